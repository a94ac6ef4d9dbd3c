/*
 * Shows a segment's text read-only and reports the caret position the user chose as the split
 * point.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit {
	/// <summary>
	/// Asks where to split a segment: the user puts the caret in the segment's text. SplitPoint is
	/// the caret's place in the plain text, or -1 when the caret is at either end.
	/// </summary>
	public class SplitSegmentDialog : Form {
		readonly TextBox mText = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical, HideSelection = false };

		public SplitSegmentDialog() {
			Text = "Split Segment";
			FormBorderStyle = FormBorderStyle.SizableToolWindow;
			StartPosition = FormStartPosition.CenterParent;
			Size = new Size(420, 220);
			var label = new Label { Text = "Place the cursor where the segment is to be split.", Dock = DockStyle.Top, Height = 24 };
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34 };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(ok);
			Controls.Add(mText);
			Controls.Add(label);
			Controls.Add(buttons);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		public ITokenizedString SourceText {
			get { return mSource; }
			set {
				mSource = value;
				// The text box holds DisplayString, so SplitPoint counts characters within that
				// string.
				mText.Text = value == null ? string.Empty : value.DisplayString;
			}
		}
		ITokenizedString mSource;

		public IUrl ReferenceUrl { get; set; }

		public int SplitPoint {
			get {
				int i = mText.SelectionStart;
				// Example: for "Hello" (length 5), a caret at 2 gives 2, while a caret at 0 or 5
				// gives -1.
				return i <= 0 || i >= mText.TextLength ? -1 : i;
			}
			// Negative values are clamped to 0, so setting -1 puts the caret at the start, which
			// then reads back as -1.
			set { mText.Select(Math.Max(0, value), 0); }
		}

		public DialogResult Run(IWin32Window owner) {
			// When UserAgent.Responder is set, its answer is returned and the form is never shown,
			// so SplitPoint keeps whatever was set beforehand.
			if (UserAgent.Responder != null)
				return UserAgent.Responder("Split Segment", MessageBoxButtons.OKCancel);
			return ShowDialog(owner);
		}
	}
}
