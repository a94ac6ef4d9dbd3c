using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.AlignFileEditorKit;
using TELTATRO.GridViewEditorKit;
using TELTATRO.LingoMdiEditorApi;

namespace TELTATRO.LingoEditorKit
{
	/// <summary>The segment manipulator part of LingoEditor: the rows that joining and splitting add and remove.</summary>
	public abstract partial class LingoEditor
	{
		/// <summary>Enter confirms the translation and moves on, as the Accept button's tooltip says.</summary>
		protected override void BuildAcceleratorTable()
		{
			AddAccelerator(new EditInsertTranslationMoveDownCommand(), Keys.Return);
		}

		/// <summary>Empties the rows and both grids, as a reload does before it loads the rows again.</summary>
		public virtual void ClearUI()
		{
			Rows.Clear();
			SourceSegmentTable.Rows.Clear();
			TargetSegmentTable.Rows.Clear();
		}

		/// <summary>The rows RemoveBlankRows took off, last removed on top: they hold the file's segments.</summary>
		readonly Stack<DataGridViewRow[]> mRemovedRows = new Stack<DataGridViewRow[]>();

		/// <summary>Adds blank rows at the end of both grids: the rows removed before, else new ones.</summary>
		public void AddBlankRows(int count)
		{
			for (int i = 0; i < count; i++)
			{
				if (mRemovedRows.Count > 0)
				{
					DataGridViewRow[] rows = mRemovedRows.Pop();
					SourceSegmentTable.Rows.Add(rows[0]);
					TargetSegmentTable.Rows.Add(rows[1]);
					LoadBlankRow(rows[0], rows[1]);
					continue;
				}
				LoadBlankRow(SpawnNewRow(SourceSegmentTable), SpawnNewRow(TargetSegmentTable));
			}
		}

		/// <summary>Gives a blank row added at the end its place in the file (a row removed before, the place it had).</summary>
		protected virtual void LoadBlankRow(DataGridViewRow sourceRow, DataGridViewRow targetRow)
		{
		}

		/// <summary>Takes a blank row removed from the end out of the file.</summary>
		protected virtual void UnloadBlankRow(DataGridViewRow sourceRow, DataGridViewRow targetRow)
		{
		}

		/// <summary>Removes the rows at the end that are blank in both grids; the number removed.</summary>
		public int RemoveBlankRows()
		{
			int removed = 0;
			while (SourceSegmentTable.RowCount > 0 && SourceSegmentTable.RowCount == TargetSegmentTable.RowCount
				&& IsBlank(SourceSegmentTable.Rows[SourceSegmentTable.RowCount - 1]) && IsBlank(TargetSegmentTable.Rows[TargetSegmentTable.RowCount - 1]))
			{
				DataGridViewRow[] rows = { SourceSegmentTable.Rows[SourceSegmentTable.RowCount - 1], TargetSegmentTable.Rows[TargetSegmentTable.RowCount - 1] };
				mRemovedRows.Push(rows);
				SourceSegmentTable.Rows.RemoveAt(SourceSegmentTable.RowCount - 1);
				TargetSegmentTable.Rows.RemoveAt(TargetSegmentTable.RowCount - 1);
				UnloadBlankRow(rows[0], rows[1]);
				removed++;
			}
			return removed;
		}

		static bool IsBlank(DataGridViewRow row)
		{
			foreach (DataGridViewCell cell in row.Cells)
			{
				if (cell.OwningColumn.Name == "SortOrder" || cell.OwningColumn.Name == "SegmentStatus" || cell.OwningColumn.Name == "SourceNode")
					continue;
				if (cell.Value != null && cell.Value.ToString().Length > 0)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Splits the selected segment at the point chosen in the split dialog: the right part goes
		/// to the row below in both grids, a blank row being added first when that row holds text.
		/// </summary>
		protected virtual bool OnEditSplitSegmentCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = SourceSegmentTable.SelectedRows.Count == 1 && TargetSegmentTable.SelectedRows.Count == 1;
				return true;
			}
			int row = SourceSegmentTable.SelectedRows[0].Index;
			ITokenizedString source = GetRowColumn(row, "Source", null) as ITokenizedString;
			int splitIndex;
			using (SplitSegmentDialog dlog = new SplitSegmentDialog())
			{
				dlog.SourceText = source;
				dlog.ReferenceUrl = CurrentUrl;
				if (dlog.Run(this) != DialogResult.OK)
				{
					cc.Aborted = true;
					return true;
				}
				splitIndex = dlog.SplitPoint;
			}
			if (splitIndex <= 0 || source == null || splitIndex >= source.Length)
			{
				UA.ReportWarning("Could not split without a location specified.");
				return true;
			}
			var op = StartOperation(cc.OperationName);
			bool last = row == SourceSegmentTable.RowCount - 1;
			bool needsBlank = last
				|| !string.IsNullOrEmpty(Convert.ToString(SourceSegmentTable["Source", row + 1].Value))
				|| !string.IsNullOrEmpty(Convert.ToString(TargetSegmentTable["Translation", row + 1].Value));
			if (needsBlank)
			{
				op.AddChange(new AddBlankAlignFileEditorChange(1, SourceSegmentTable.Rows[row]));
				// Below the last row no translation moves down: the one row added is the split's; a second,
				// left blank in both, would be taken off with the first by the undo of this shift.
				if (!last)
					op.AddChange(new AddBlankAlignFileEditorChange(1, TargetSegmentTable.Rows[row]));
			}
			op.AddChange(new SplitAlignFileEditorChange(SourceSegmentTable["Source", row], null, splitIndex));
			if (needsBlank)
			{
				// Each shift added a row to both grids: the one left blank in both goes again.
				op.AddChange(new RemoveBlankAlignFileEditorChange(new List<System.Windows.Forms.DataGridCell>(), SourceSegmentTable));
			}
			op.Run();
			// The source box shows the row's left part.
			Original = (ITokenizedString)GetRowColumn(row, "Source", null);
			return true;
		}
	}
}
