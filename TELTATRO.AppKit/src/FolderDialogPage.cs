/*
 * A wizard page for a name and a parent folder; subclasses pick the page that follows through
 * NextPageName. Each activation sets that next page on the wizard, if there is one, and fills an
 * empty folder box with the user's documents folder. Validation rejects a blank name, a name with
 * characters not allowed in file names, and a blank folder, and it reports only the first problem.
 * For example, a name made only of spaces counts as blank, and a/b fails the character check.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace TELTATRO.AppKit {
	/// <summary>A wizard page asking for a name and the folder it goes in (attribute_Name, attribute_Folder).</summary>
	public class FolderDialogPage : Dialog {
		protected readonly TextBox mName = new TextBox { Name = AttributePrefix + "Name", Location = new Point(140, 40), Width = 300 };
		protected readonly TextBox mFolder = new TextBox { Name = AttributePrefix + "Folder", Location = new Point(140, 76), Width = 300 };
		protected readonly Button mBrowse = new Button { Text = "Browse...", Location = new Point(448, 74), Width = 80 };

		public FolderDialogPage() {
			ClientSize = new Size(594, 300);
			Controls.Add(new Label { Text = "Name:", Location = new Point(40, 43), AutoSize = true });
			Controls.Add(new Label { Text = "Folder:", Location = new Point(40, 79), AutoSize = true });
			Controls.Add(mName);
			Controls.Add(mFolder);
			Controls.Add(mBrowse);
		}

		/// <summary>The page that follows this one.</summary>
		protected virtual string NextPageName {
			get { return null; }
		}

		protected override void OnDialogActivated(EventArgs e) {
			base.OnDialogActivated(e);
			if (WizardDialog != null)
				WizardDialog.SetNextPage(NextPageName);
			if (string.IsNullOrEmpty(mFolder.Text))
				mFolder.Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		}

		protected override bool OnControlClicked(Control c) {
			if (c == mBrowse) {
				using (FolderBrowserDialog fb = new FolderBrowserDialog { SelectedPath = mFolder.Text }) {
					if (fb.ShowDialog(this) == DialogResult.OK)
						mFolder.Text = fb.SelectedPath;
				}
				return true;
			}
			return base.OnControlClicked(c);
		}

		protected override void OnValidateInput(CancelEventArgs e) {
			base.OnValidateInput(e);
			if (mName.Text.Trim().Length == 0 || mName.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) {
				UA.ReportWarning("Please enter a name that can be used as a file name.");
				e.Cancel = true;
			} else if (mFolder.Text.Trim().Length == 0) {
				UA.ReportWarning("Please choose a folder.");
				e.Cancel = true;
			}
		}
	}
}
