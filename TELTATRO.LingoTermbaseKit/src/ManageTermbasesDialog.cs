/*
 * Shows the URLs of TermbaseAdminController.Termbases in a list. Create, Add and Remove call the
 * controller at once, and after any of them the list is reloaded and the UI updated, so Remove is
 * enabled only while an item is selected. Close returns OK and is also the cancel button.
 * TermbaseAdminController must be set before the dialog opens.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.LingoTermbaseKit {
	/// <summary>
	/// Lists the referenced termbases and creates, adds and removes them; each change is made at once.
	/// </summary>
	public class ManageTermbasesDialog : Dialog {
		const string FileFilter = "Lingo termbases (*.litdb)|*.litdb|All files (*.*)|*.*";

		ListBox mList;
		Button mCreate;
		Button mAdd;
		Button mRemove;

		public ManageTermbasesDialog() {
			Text = "Manage Termbases";
			ClientSize = new Size(480, 260);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			mList = new ListBox { Name = "Termbases", Location = new Point(10, 10), Size = new Size(370, 240), HorizontalScrollbar = true };
			mCreate = new Button { Text = "Create...", Location = new Point(395, 10), Width = 75 };
			mAdd = new Button { Text = "Add...", Location = new Point(395, 40), Width = 75 };
			mRemove = new Button { Text = "Remove", Location = new Point(395, 70), Width = 75 };
			Button close = new Button { Text = "Close", Location = new Point(395, 225), Width = 75, DialogResult = DialogResult.OK };
			Controls.AddRange(new Control[] { mList, mCreate, mAdd, mRemove, close });
			CancelButton = close;
		}

		public ITermbaseAdminController TermbaseAdminController { get; set; }

		public DialogResult Run(Control owner) {
			return ShowDialog(owner == null ? null : owner.FindForm());
		}

		protected override void OnDialogInit(EventArgs e) {
			base.OnDialogInit(e);
			LoadList();
		}

		void LoadList() {
			mList.Items.Clear();
			foreach (IUrl url in TermbaseAdminController.Termbases)
				mList.Items.Add(url);
		}

		protected override void OnUpdateUI(Control c) {
			base.OnUpdateUI(c);
			mRemove.Enabled = mList.SelectedItem != null;
		}

		protected override bool OnControlClicked(Control c) {
			if (c == mCreate) {
				// DefaultExt comes from Termbase.Extension, so a name typed without one gets it
				// added.
				using (var fd = new SaveFileDialog { Filter = FileFilter, DefaultExt = Termbase.Extension, Title = "Create Termbase" }) {
					if (fd.ShowDialog(this) == DialogResult.OK)
						CreateTermbase(new Url(fd.FileName));
				}
			} else if (c == mAdd) {
				using (var fd = new OpenFileDialog { Filter = FileFilter, Title = "Add Termbase" }) {
					// A warning appears only when the controller returns false; cancelling the
					// file dialog does nothing.
					if (fd.ShowDialog(this) == DialogResult.OK && !TermbaseAdminController.AddTermbase(new Url(fd.FileName)))
						UA.ReportWarning(string.Format("{0} does not exist.", fd.FileName));
				}
			} else if (c == mRemove) {
				if (mList.SelectedItem != null)
					TermbaseAdminController.RemoveTermbase((IUrl)mList.SelectedItem);
			} else {
				// Clicks on other controls are left to the base handling.
				return false;
			}
			// The list is reloaded after every handled click, even after a cancelled file dialog.
			LoadList();
			UpdateUI(c);
			return true;
		}

		void CreateTermbase(IUrl url) {
			try {
				TermbaseAdminController.CreateTermbase(url);
			} catch (Exception ex) {
				UA.ReportWarning(ex.Message);
			}
		}
	}
}
