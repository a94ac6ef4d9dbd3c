using System.Drawing;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.LingoMdiEditorApi;

namespace TELTATRO.LingoEditorKit
{
	public abstract partial class LingoEditor
	{
		bool mPlainText;
		bool mPlainTextHooked;

		/// <summary>
		/// Shows the segment grids as plain black text on white, or again in their fonts and status
		/// colors. Only the painting changes: the cells keep their styles, whose back colors tell
		/// the rows' status.
		/// </summary>
		protected bool OnViewToggleGridViewColorsCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = SourceSegmentTable != null;
				cc.Checked = mPlainText;
				return true;
			}
			if (!mPlainTextHooked)
			{
				SourceSegmentTable.CellFormatting += OnPlainTextCellFormatting;
				TargetSegmentTable.CellFormatting += OnPlainTextCellFormatting;
				mPlainTextHooked = true;
			}
			mPlainText = !mPlainText;
			SourceSegmentTable.Invalidate();
			TargetSegmentTable.Invalidate();
			return true;
		}

		void OnPlainTextCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
		{
			if (!mPlainText)
			{
				return;
			}
			e.CellStyle.BackColor = Color.White;
			e.CellStyle.ForeColor = Color.Black;
			e.CellStyle.Font = SystemFonts.DefaultFont;
		}
	}
}
