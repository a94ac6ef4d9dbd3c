/*
 * Runs a sequence of named pages inside one dialog and carries their values from page to page
 * through the dialog's PropertyBag. ShowPage saves the leaving page into the bag, then initialises
 * the arriving page and loads it from the bag, so a later page sees what earlier pages entered.
 * Next follows mNextPage, which defaults to the following page in the order added, and pushes the
 * page it leaves onto a history stack that Back pops. Only pages that have been shown take part in
 * the final SaveToPropertyBag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit {
	/// <summary>
	/// A dialog of pages shown one after the other, with Back, Next, Finish and Cancel. Each page
	/// is a Dialog whose "attribute_" controls go into the wizard's PropertyBag.
	/// </summary>
	public partial class WizardDialog : Dialog {
		readonly List<KeyValuePair<string, Dialog>> mPages = new List<KeyValuePair<string, Dialog>>();
		/// <summary>
		/// Names of the pages left by Next, most recent on top. Back pops them, so it retraces the
		/// path actually taken even when SetNextPage skipped pages.
		/// </summary>
		readonly Stack<string> mHistory = new Stack<string>();
		readonly Panel mHeader = new Panel { Dock = DockStyle.Top, Height = 64, BackColor = SystemColors.Window };
		readonly Label mHeading = new Label { Location = new Point(12, 10), AutoSize = true, Font = new Font(SystemFonts.DialogFont, FontStyle.Bold) };
		readonly Label mSubheading = new Label { Location = new Point(24, 34), AutoSize = true };
		readonly PictureBox mIcon = new PictureBox { Dock = DockStyle.Right, Width = 64, SizeMode = PictureBoxSizeMode.CenterImage };
		readonly Panel mPageArea = new Panel { Dock = DockStyle.Fill };
		readonly Panel mButtons = new Panel { Dock = DockStyle.Bottom, Height = 44 };
		readonly CheckBox mShowCheckBox = new CheckBox { Location = new Point(12, 12), AutoSize = true };
		readonly Button mBack = new Button { Text = "< Back", Width = 80, Anchor = AnchorStyles.Top | AnchorStyles.Right };
		readonly Button mNext = new Button { Text = "Next >", Width = 80, Anchor = AnchorStyles.Top | AnchorStyles.Right };
		readonly Button mFinish = new Button { Text = "Finish", Width = 80, Anchor = AnchorStyles.Top | AnchorStyles.Right };
		readonly Button mCancel = new Button { Text = "Cancel", Width = 80, Anchor = AnchorStyles.Top | AnchorStyles.Right, DialogResult = DialogResult.Cancel };
		string mCurrent;
		string mNextPage;
		/// <summary>
		/// Pages that have loaded the bag at least once. A page stays here after Back leaves it, so
		/// its values are still saved.
		/// </summary>
		readonly HashSet<Dialog> mShown = new HashSet<Dialog>();

		public WizardDialog() {
			ClientSize = new Size(600, 440);
			MinimizeBox = false;
			MaximizeBox = false;
			mHeader.Controls.Add(mIcon);
			mHeader.Controls.Add(mSubheading);
			mHeader.Controls.Add(mHeading);
			// The buttons keep their distance to the right edge of the panel as wide as the dialog.
			mButtons.Width = ClientSize.Width;
			// With the 600-pixel client width, x starts at 600 - 352 = 248. The 80-wide buttons
			// sit at 248, 336, 424 and 512, so Cancel ends at 592, 8 pixels from the edge.
			int x = ClientSize.Width - 4 * 88;
			foreach (Button b in new[] { mBack, mNext, mFinish, mCancel }) {
				b.Location = new Point(x, 10);
				x += 88;
				mButtons.Controls.Add(b);
			}
			mButtons.Controls.Add(mShowCheckBox);
			Controls.Add(mPageArea);
			Controls.Add(mButtons);
			Controls.Add(mHeader);
			AcceptButton = mFinish;
			CancelButton = mCancel;
		}

		public CheckBox ShowCheckBox {
			get { return mShowCheckBox; }
		}

		public Button BackButton {
			get { return mBack; }
		}

		public Button NextButton {
			get { return mNext; }
		}

		public Button FinishButton {
			get { return mFinish; }
		}

		public Image WizardIcon {
			get { return mIcon.Image; }
			set { mIcon.Image = value; }
		}

		public string WizardHeading {
			get { return mHeading.Text; }
			set { mHeading.Text = value; }
		}

		public string WizardSubheading {
			get { return mSubheading.Text; }
			set { mSubheading.Text = value; }
		}

		/// <summary>What Finish does; the pages set it once their input suffices.</summary>
		public string FinishAction { get; set; }

		public Dialog CurrentPage {
			get { return FindPage(mCurrent); }
		}

		public string CurrentPageName {
			get { return mCurrent; }
		}

		public IEnumerable<Dialog> Pages {
			get { return mPages.Select(p => p.Value); }
		}

		public void AddPage(Dialog page, string name) {
			// Pages are embedded as borderless child controls that fill the page area and start
			// hidden; ShowPage makes one visible at a time.
			page.ParentDialog = this;
			page.TopLevel = false;
			page.FormBorderStyle = FormBorderStyle.None;
			page.Dock = DockStyle.Fill;
			page.Visible = false;
			mPages.Add(new KeyValuePair<string, Dialog>(name, page));
			mPageArea.Controls.Add(page);
		}

		public Dialog FindPage(string name) {
			// With duplicate names, the page added first wins. An unknown name gives null.
			return mPages.Where(p => p.Key == name).Select(p => p.Value).FirstOrDefault();
		}

		/// <summary>The page Next goes to from the current one; null makes the current page the last.</summary>
		public void SetNextPage(string name) {
			// ShowPage resets mNextPage every time a page is shown, so this must be called while
			// the page it applies to is current.
			mNextPage = name;
			UpdateButtons();
		}

		protected override void OnDialogInit(EventArgs e) {
			base.OnDialogInit(e);
			mBack.Click += (s, a) => GoBack();
			mNext.Click += (s, a) => GoNext();
			// The first page added is always the starting page; a wizard with no pages shows none.
			if (mPages.Count > 0)
				ShowPage(mPages[0].Key);
		}

		public void ShowPage(string name) {
			Dialog page = FindPage(name);
			// An unknown name leaves the current page as it is.
			if (page == null)
				return;
			if (CurrentPage != null) {
				CurrentPage.SaveToPropertyBag(PropertyBag);
				CurrentPage.Visible = false;
			}
			mCurrent = name;
			int i = mPages.FindIndex(p => p.Key == name);
			// Defaults to the page added after this one. For the last page it is null, which
			// disables Next.
			mNextPage = i + 1 < mPages.Count ? mPages[i + 1].Key : null;
			page.InitDialog();
			page.LoadFromPropertyBag(PropertyBag);
			mShown.Add(page);
			page.Visible = true;
			page.ActivatePage();
			UpdateButtons();
			OnUpdateUI(null);
		}

		public void GoNext() {
			// Next is refused when there is no next page or the current page fails ValidatePage.
			// Back never validates.
			if (mNextPage == null || CurrentPage == null || !CurrentPage.ValidatePage())
				return;
			mHistory.Push(mCurrent);
			ShowPage(mNextPage);
		}

		public void GoBack() {
			if (mHistory.Count > 0)
				ShowPage(mHistory.Pop());
		}

		void UpdateButtons() {
			mBack.Enabled = mHistory.Count > 0;
			mNext.Enabled = mNextPage != null;
		}

		/// <summary>The values of the wizard's own controls and of the pages shown (the others never took the bag's values).</summary>
		public override void SaveToPropertyBag(PropertyBag bag) {
			base.SaveToPropertyBag(bag);
			foreach (Dialog page in Pages.Where(p => mShown.Contains(p)))
				page.SaveToPropertyBag(bag);
		}

		protected override void OnValidateInput(System.ComponentModel.CancelEventArgs e) {
			base.OnValidateInput(e);
			// Validation of the whole dialog also fails while the current page does not pass
			// ValidatePage.
			if (CurrentPage != null && !CurrentPage.ValidatePage())
				e.Cancel = true;
		}
	}
}
