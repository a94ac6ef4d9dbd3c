/*
 * Collects the inputs of a new align project in a one-page wizard whose property bag holds each
 * field under an attribute_ key. Before the Files page is added, the constructor seeds the two
 * language entries from the registry's remembered defaults. SaveSettings writes the chosen
 * languages back under the same registry keys, so the next wizard starts from them. The Files page
 * fills the project path from the source path until the user types another path. It refuses the
 * input until both paths exist and are of the same kind, the languages differ and a project path
 * is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace B3.AlignMdiEditorKit {
	/// <summary>
	/// The New Align Project Wizard: a source file (or folder) and its translation, their
	/// languages, and where the project is saved (attribute_SourceFile, attribute_SourceLanguage,
	/// attribute_TargetFile, attribute_TargetLanguage, attribute_ProjectFile).
	/// </summary>
	public class NewAlignProjectWizardDialog : WizardDialog {
		public NewAlignProjectWizardDialog() {
			Text = "New Align Project Wizard";
			WizardHeading = "Start a new Align project...";
			ShowCheckBox.Visible = false;
			PropertyBag = new PropertyBag(DialogPropertyPath.Delimiter);
			// The language codes fall back to en and ja while the registry holds nothing yet under
			// these keys.
			PropertyBag["attribute_SourceLanguage"] = Registry.Shared.GetString("DefaultLanguages/SourceLanguage", "en");
			PropertyBag["attribute_TargetLanguage"] = Registry.Shared.GetString("DefaultLanguages/TargetLanguage", "ja");
			// AcceptPropertyBag points at the same instance, so the seeded languages and the
			// accepted values share one bag.
			AcceptPropertyBag = PropertyBag;
			// The application and its icon can each be absent; in that case WizardIcon is not set
			// here.
			if (TELTATRO.AppKit.Application.Shared != null && TELTATRO.AppKit.Application.Shared.WizardIcon != null)
				WizardIcon = ApplicationResources.Shared.LoadImage(TELTATRO.AppKit.Application.Shared.WizardIcon.ToString());
			AddPage(new NewAlignProjectFilesDialogPage(), "Files");
		}

		protected override void SaveSettings() {
			base.SaveSettings();
			// The keys match those read in the constructor, so the languages picked now become the
			// defaults next time.
			Registry.Shared.Set("DefaultLanguages/SourceLanguage", PropertyBag.GetString("attribute_SourceLanguage"));
			Registry.Shared.Set("DefaultLanguages/TargetLanguage", PropertyBag.GetString("attribute_TargetLanguage"));
		}
	}

	/// <summary>The page of the files and languages to align.</summary>
	public class NewAlignProjectFilesDialogPage : Dialog {
		/// <summary>
		/// Each input is named AttributePrefix plus a field suffix (SourceFile, SourceLanguage and
		/// so on). The layout uses fixed pixel positions, with each group of rows 86 pixels below
		/// the last: the text boxes sit at 30, 116 and 202.
		/// </summary>
		readonly TextBox mSourceFile = new TextBox { Name = AttributePrefix + "SourceFile", Location = new Point(20, 30), Width = 440 };
		readonly Button mBrowseSource = new Button { Text = "Browse...", Location = new Point(470, 28), Width = 90 };
		readonly ComboBox mSourceLanguage = NewLanguageBox("SourceLanguage", 58);
		readonly TextBox mTargetFile = new TextBox { Name = AttributePrefix + "TargetFile", Location = new Point(20, 116), Width = 440 };
		readonly Button mBrowseTarget = new Button { Text = "Browse...", Location = new Point(470, 114), Width = 90 };
		readonly ComboBox mTargetLanguage = NewLanguageBox("TargetLanguage", 144);
		readonly TextBox mProjectFile = new TextBox { Name = AttributePrefix + "ProjectFile", Location = new Point(20, 202), Width = 440 };
		readonly Button mBrowseProject = new Button { Text = "Browse...", Location = new Point(470, 200), Width = 90 };

		/// <summary>
		/// Each box gets its own copy of the shared language list, because two combo boxes bound to
		/// one list in the same form follow each other's selection. DropDownList limits the choice
		/// to listed languages, and SelectedValue is then the language's Code.
		/// </summary>
		static ComboBox NewLanguageBox(string name, int y) {
			return new ComboBox {
				Name = AttributePrefix + name, Location = new Point(20, y), Width = 300, DropDownStyle = ComboBoxStyle.DropDownList,
				DisplayMember = "Language", ValueMember = "Code",
				DataSource = new List<XmlLanguage>(XmlLanguageManager.Shared.Languages)
			};
		}

		public NewAlignProjectFilesDialogPage() {
			ClientSize = new Size(594, 300);
			Text = "Files";
			Controls.Add(new Label { Text = "Source file (or folder) and its language:", Location = new Point(20, 10), AutoSize = true });
			Controls.Add(new Label { Text = "Translated file (or folder) and its language:", Location = new Point(20, 96), AutoSize = true });
			Controls.Add(new Label { Text = "Save the align project as:", Location = new Point(20, 182), AutoSize = true });
			Controls.AddRange(new Control[] { mSourceFile, mBrowseSource, mSourceLanguage, mTargetFile, mBrowseTarget, mTargetLanguage, mProjectFile, mBrowseProject });
		}

		protected override void OnDialogActivated(EventArgs e) {
			base.OnDialogActivated(e);
			// This is set on every activation because the subheading belongs to the wizard, not to
			// this page.
			WizardDialog.WizardSubheading = "Choose a source file and its translation, and their languages.";
		}

		/// <summary>
		/// The method returns true for the three Browse buttons to mark the click as handled; any
		/// other control goes to the base class. Cancelling a file dialog leaves its text box
		/// unchanged.
		/// </summary>
		protected override bool OnControlClicked(Control c) {
			if (c == mBrowseSource || c == mBrowseTarget) {
				// One handler serves both Browse buttons: the clicked button picks the dialog
				// title and the box that takes the file. CheckFileExists means this dialog only
				// picks existing files, though a folder typed by hand still passes validation.
				using (var dialog = new OpenFileDialog { CheckFileExists = true, Title = c == mBrowseSource ? "Source File" : "Translated File" }) {
					if (dialog.ShowDialog(this) == DialogResult.OK)
						(c == mBrowseSource ? mSourceFile : mTargetFile).Text = dialog.FileName;
				}
				return true;
			}
			if (c == mBrowseProject) {
				// The current project path seeds the dialog, and DefaultExt appends .lialign when
				// the user types a name without an extension.
				using (var dialog = new SaveFileDialog { Filter = "Align projects (*.lialign)|*.lialign", DefaultExt = "lialign", FileName = mProjectFile.Text }) {
					if (dialog.ShowDialog(this) == DialogResult.OK)
						mProjectFile.Text = dialog.FileName;
				}
				return true;
			}
			return base.OnControlClicked(c);
		}

		/// <summary>The project is named after the source until another name is given.</summary>
		protected override void OnUpdateUI(Control c) {
			base.OnUpdateUI(c);
			// mDefaultProjectFile remembers the path this method last filled in. While the project
			// box is empty or still holds that path, source edits keep replacing it. Once the user
			// types anything else, the project path stays as typed.
			if (c != mSourceFile || (mProjectFile.Text.Length > 0 && mProjectFile.Text != mDefaultProjectFile))
				return;
			// The trailing separator is trimmed so a folder names the project after itself. For
			// example, C:\Docs\Book\ becomes C:\Docs\Book and then C:\Docs\Book.lialign, while a
			// file C:\Docs\a.txt becomes C:\Docs\a.lialign. An empty source empties the project
			// box too.
			string source = mSourceFile.Text.Trim().TrimEnd(Path.DirectorySeparatorChar);
			mDefaultProjectFile = source.Length == 0 ? string.Empty : Path.ChangeExtension(source, "lialign");
			mProjectFile.Text = mDefaultProjectFile;
		}
		/// <summary>
		/// This is null until the first source edit fills the project box.
		/// </summary>
		string mDefaultProjectFile;

		protected override void OnValidateInput(CancelEventArgs e) {
			base.OnValidateInput(e);
			string source = mSourceFile.Text.Trim();
			string target = mTargetFile.Text.Trim();
			string message = null;
			// The checks run in order, and only the first failure is reported. Both paths exist by
			// the file-or-folder check, so File.Exists differing means one path is a file and the
			// other a folder. The languages are compared by their selected codes through
			// object.Equals, so two null selections also count as equal.
			if (!File.Exists(source) && !Directory.Exists(source))
				message = "Choose the source file to align.";
			else if (!File.Exists(target) && !Directory.Exists(target))
				message = "Choose the translated file to align.";
			else if (File.Exists(source) != File.Exists(target))
				message = "Choose two files, or two folders.";
			else if (Equals(mSourceLanguage.SelectedValue, mTargetLanguage.SelectedValue))
				message = "The source and target language must differ.";
			else if (mProjectFile.Text.Trim().Length == 0)
				message = "Choose where to save the align project.";
			// Setting e.Cancel refuses the input after the warning is shown.
			if (message != null) {
				UA.ReportWarning(message);
				e.Cancel = true;
			}
		}
	}
}
