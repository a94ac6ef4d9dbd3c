using System;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlTextKit;

namespace TELTATRO.XmlEditorKit {
	/// <summary>
	/// A small editor around one segment box: an optional tool strip above the box, a note shown
	/// while it is empty, and a count of the edits made since the last load.
	/// </summary>
	public class XmlControlTextEditor : Editor, IModifiable {
		BoxViewHostControl mTextControl;
		CustomToolStrip mToolStrip;
		Label mEmptyNote;

		public XmlControlTextEditor() {
			CanUseToolStrips = true;
		}

		public bool CanUseToolStrips { get; set; }
		public bool CanSave { get; set; }
		public bool CanAutoReload { get; set; }
		public int Modified { get; set; }

		public BoxViewHostControl TextControl {
			get { return mTextControl; }
		}

		protected virtual BoxViewHostControl CreateTextControl() {
			return new BoxViewHostControl();
		}

		/// <summary>Sets the editor up inside its owner; the document comes later through TextControl.</summary>
		public void Init(IUrl url, Editor parent, bool embedded) {
			OwnerEditor = parent;
			CurrentUrl = url;
			mTextControl = CreateTextControl();
			mTextControl.Dock = DockStyle.Fill;
			mTextControl.ReferenceUrl = url;
			mTextControl.ControlAdded += (s, e) => {
				BoxView view = e.Control as BoxView;
				if (view != null) {
					view.ContentChanged += (s2, e2) => Modified++;
					view.Click += (s2, e2) => OnClick(e2);
				}
			};
			Controls.Add(mTextControl);
		}

		/// <summary>Shows the editor: builds its tool strip when it may have one.</summary>
		public void Run() {
			if (CanUseToolStrips && mToolStrip == null) {
				mToolStrip = new CustomToolStrip { Dock = DockStyle.Top };
				BuildStandardToolStripItems(mToolStrip);
				Controls.Add(mToolStrip);
				CommandRouter.UpdateItems(mToolStrip.Items);
			}
			if (mTextControl.BoxView == null)
				mTextControl.LoadSegment(string.Empty);
		}

		protected virtual void BuildStandardToolStripItems(ToolStrip strip) {
		}

		public bool HasChangesToSave() {
			return CanSave && Modified > 0;
		}

		public bool HasEmptyNote {
			get { return mEmptyNote != null; }
		}

		/// <summary>Shows a note over the box, such as "(multiple rows selected)".</summary>
		public void SetEmptyNote(string note) {
			if (mEmptyNote == null) {
				mEmptyNote = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter, ForeColor = System.Drawing.SystemColors.GrayText, BackColor = System.Drawing.SystemColors.Window };
				Controls.Add(mEmptyNote);
				mEmptyNote.BringToFront();
			}
			mEmptyNote.Text = note;
		}

		public void ResetEmptyNote() {
			if (mEmptyNote == null)
				return;
			Controls.Remove(mEmptyNote);
			mEmptyNote.Dispose();
			mEmptyNote = null;
		}

		public void SelectPrimary() {
			if (mTextControl != null && mTextControl.BoxView != null)
				mTextControl.BoxView.Focus();
		}

		/// <summary>Commands go on to the control the editor sits in (the pane), then to the owner.</summary>
		public override IResponder GetNextResponder() {
			IResponder r = CommandRouter.FindResponder(Parent);
			return r ?? OwnerEditor;
		}

		public override IResponder GetFirstResponder() {
			if (mTextControl != null && mTextControl.BoxView != null && mTextControl.BoxView.ContainsFocus)
				return mTextControl.BoxView;
			return this;
		}

		protected override void Dispose(bool disposing) {
			base.Dispose(disposing);
		}
	}
}
