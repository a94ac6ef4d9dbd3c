using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit {
	/// <summary>Reading, setting and checking a dialog's controls; unique names for files and folders.</summary>
	public partial class Dialog {
		readonly List<Control> mSavedControls = new List<Control>();

		/// <summary>True while the dialog is only shown (as in a designer): it checks and does nothing.</summary>
		public bool PreviewMode { get; set; }

		public string GetControlString(Control c) {
			return c.Text.Trim();
		}

		/// <summary>Sets a control's value as the user would, without the dialog taking it for input.</summary>
		public void SetControl(Control c, object value) {
			InSetControl++;
			try {
				if (c is CheckBox)
					((CheckBox)c).Checked = Convert.ToBoolean(value);
				else
					c.Text = Convert.ToString(value);
			} finally {
				InSetControl--;
			}
			UpdateUI(c);
		}

		/// <summary>"savevalue": the control's value is kept in the dialog's settings, and filled in from them now.</summary>
		public void SetControlProperty(Control c, string property, object value) {
			if (property != "savevalue" || !Convert.ToBoolean(value) || mSavedControls.Contains(c))
				return;
			mSavedControls.Add(c);
			string saved = Registry.GetString(c.Name, null);
			if (saved != null)
				c.Text = saved;
		}

		void SaveControlValues() {
			foreach (Control c in mSavedControls)
				Registry.Set(c.Name, GetControlString(c));
		}

		/// <summary>Puts a control in the place of another (same parent, bounds, anchors and tab order).</summary>
		public void ReplaceControl(Control old, Control replacement) {
			Control parent = old.Parent;
			if (parent == null)
				return;
			replacement.Bounds = old.Bounds;
			replacement.Anchor = old.Anchor;
			replacement.Dock = old.Dock;
			replacement.TabIndex = old.TabIndex;
			int index = parent.Controls.GetChildIndex(old);
			parent.Controls.Remove(old);
			parent.Controls.Add(replacement);
			parent.Controls.SetChildIndex(replacement, index);
		}

		/// <summary>A folder the user picks; null when cancelled.</summary>
		public IUrl SelectFolder(IWin32Window owner, string title) {
			using (var dialog = new FolderBrowserDialog { Description = title }) {
				if (dialog.ShowDialog(owner) != DialogResult.OK)
					return null;
				return new Url(dialog.SelectedPath);
			}
		}

		/// <summary>Makes the name in nameCtrl one no file or folder in folder has yet.</summary>
		public void GenerateAndSetUniqueFile(Control nameCtrl, Control folderCtrl, IUrl folder) {
			string name = GetControlString(nameCtrl);
			if (folder == null || name.Length == 0)
				return;
			SetControl(nameCtrl, FileSystem.Shared.GenerateUniqueUrl(folder.AddFile(name)).Name);
		}

		/// <summary>Makes the name in nameCtrl, given the extension, one no file or folder in destination has yet.</summary>
		public void GenerateAndSetUniqueFile(Control nameCtrl, Control folderCtrl, Control extensionCtrl, IUrl destination, string extension) {
			string name = GetControlString(nameCtrl);
			if (destination == null || destination.IsEmpty || name.Length == 0)
				return;
			IUrl file = destination.AddFile(name);
			if (!string.IsNullOrEmpty(extension))
				file = file.ToExtension(extension);
			SetControl(nameCtrl, FileSystem.Shared.GenerateUniqueUrl(file).Name);
		}

		/// <summary>A folder in destination named after nameCtrl (with the extension) that does not exist yet; its name goes into nameCtrl.</summary>
		public IUrl GenerateAndSetUniqueFolder(Control nameCtrl, IUrl destination, string extension) {
			string name = GetControlString(nameCtrl);
			if (!string.IsNullOrEmpty(extension))
				name = name + "." + extension.TrimStart('.');
			IUrl folder = destination == null || destination.IsEmpty ? new Url(name) : FileSystem.Shared.GenerateUniqueUrl(destination.AddFolder(name));
			SetControl(nameCtrl, folder.Name);
			return folder;
		}

		/// <summary>Focuses the control whose value was refused, its text selected.</summary>
		public void ShowValidationError(Control c) {
			c.Focus();
			if (c is TextBoxBase)
				((TextBoxBase)c).SelectAll();
		}

		bool Refuse(Control c, string message) {
			UA.ReportException(message);
			ShowValidationError(c);
			return false;
		}

		public bool ValidateNonEmpty(Control c, string what) {
			return GetControlString(c).Length > 0 || Refuse(c, string.Format("Please enter the {0}.", what.ToLowerInvariant()));
		}

		/// <summary>A well-formed path; when mustExist, an existing one.</summary>
		public bool ValidatePath(Control c, string what, bool mustExist) {
			string path = GetControlString(c);
			if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
				return Refuse(c, string.Format("The {0} \"{1}\" is not a valid path.", what.ToLowerInvariant(), path));
			if (mustExist && !Directory.Exists(path) && !File.Exists(path))
				return Refuse(c, string.Format("The {0} \"{1}\" does not exist.", what.ToLowerInvariant(), path));
			return true;
		}

		public bool ValidateAbsolutePath(Control c, string what, bool mustExist) {
			if (!Path.IsPathRooted(GetControlString(c)))
				return Refuse(c, string.Format("The {0} \"{1}\" must be a full path.", what.ToLowerInvariant(), GetControlString(c)));
			return ValidatePath(c, what, mustExist);
		}

		/// <summary>A name without characters a file name cannot hold; when mustExist, that of an existing file.</summary>
		public bool ValidateFileName(Control c, string what, bool mustExist) {
			string name = GetControlString(c);
			if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.IndexOfAny(new[] { '/', '\\', ':', '*', '?', '"', '<', '>', '|' }) >= 0)
				return Refuse(c, string.Format("The {0} \"{1}\" holds characters a file name cannot have.", what.ToLowerInvariant(), name));
			if (mustExist && !File.Exists(name))
				return Refuse(c, string.Format("The {0} \"{1}\" does not exist.", what.ToLowerInvariant(), name));
			return true;
		}
	}

	/// <summary>Going to a page directly, as a one-step wizard does.</summary>
	public partial class WizardDialog {
		/// <summary>Forgets the pages visited, so Back cannot return to them.</summary>
		public void ClearPageHistory() {
			mHistory.Clear();
			UpdateButtons();
		}

		/// <summary>Shows the page once the current one accepts its input; false when it does not, or there is no such page.</summary>
		public bool SelectPage(string name) {
			if (FindPage(name) == null || (CurrentPage != null && !CurrentPage.ValidatePage()))
				return false;
			ShowPage(name);
			return true;
		}

		/// <summary>The cancel button cancels (again): enabled, titled Cancel.</summary>
		public void MakeCancelButtonCancelButton() {
			Control cancel = CancelButton as Control;
			if (cancel != null) {
				cancel.Text = "Cancel";
				cancel.Enabled = true;
			}
		}
	}
}
