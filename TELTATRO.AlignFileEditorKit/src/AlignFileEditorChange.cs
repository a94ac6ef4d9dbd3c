using System;
using System.Windows.Forms;
using System.Collections.Generic;

using TELTATRO;
using TELTATRO.AppKit;

namespace TELTATRO.AlignFileEditorKit
{
	/// <summary>
	/// Splits one cell's text at a character index and puts the right-hand part in the cell below.
	/// Undo joins the two parts again and clears the lower cell.
	/// </summary>
	public class SplitAlignFileEditorChange : AlignFileEditorChange
	{
		DataGridCell mOriginalCell;
		DataGridCell mNewCell;
		int mSplitIndex;

		public SplitAlignFileEditorChange(DataGridViewCell source, DataGridViewCell target, int splitindex)
		{
			mOriginalCell = ComputeAddress(source);
			GridView = source.DataGridView as CustomDataGridView;
			// The segment as its editor gives it (a grid editor's cell Tag may hold its own model).
			// Do casts this entry to ITokenizedString, so a cell without a segment cannot be split.
			CellData[mOriginalCell] = GetCell(mOriginalCell);
			if (target == null)
			{
				mNewCell = new DataGridCell(mOriginalCell.RowNumber + 1, mOriginalCell.ColumnNumber);
			}
			else
			{
				mNewCell = ComputeAddress(target);
			}
			mSplitIndex = splitindex;

			GridView = source.DataGridView as CustomDataGridView;
		}

		public override void Do()
		{
			ITokenizedString segment = CellData[mOriginalCell] as ITokenizedString;

			ITokenizedString sourceLeft = segment.Substring(0, mSplitIndex);
			// With length 10 and index 4, the left part is characters 0–3 and the right part is
			// the 6 characters from 4 on.
			ITokenizedString sourceRight = segment.Substring(mSplitIndex, segment.Length - mSplitIndex);

			CellData[mOriginalCell] = sourceLeft;
			CellData[mNewCell] = sourceRight;

			this.SetCell(mOriginalCell, sourceLeft);
			this.SetCell(mNewCell, sourceRight);
			GridView.Invalidate();
		}

		public override void Undo()
		{
			ITokenizedString sourceLeft = CellData[mOriginalCell] as ITokenizedString;
			ITokenizedString sourceRight = CellData[mNewCell] as ITokenizedString;

			ITokenizedString segment = sourceLeft.Append(sourceRight);
			// Kept whole again, so that a redo splits the whole segment.
			CellData[mOriginalCell] = segment;
			this.SetCell(mOriginalCell, segment);
			// The lower cell is cleared but not removed; removing a blank inserted by the same
			// operation is left to that change's own undo.
			this.SetCell(mNewCell, string.Empty);

			GridView.Invalidate();
		}
	}

	public interface ISegmentManipulator
	{
		string SourceLanguage { get;}
		string TargetLanguage { get;}


		void AddBlankRows(int count);
		int RemoveBlankRows();
	}

	/// <summary>
	/// Inserts blank rows and pushes every non-SortOrder column of the cells below the reference
	/// row down by one. Undo runs the parent's removal Do.
	/// </summary>
	public class AddBlankAlignFileEditorChange : RemoveBlankAlignFileEditorChange
	{
		int mReferenceRow;

		protected int ReferenceRow
		{
			get { return mReferenceRow; }
			set { mReferenceRow = value; }
		}

		public AddBlankAlignFileEditorChange(int count, DataGridViewRow refrow)
		{
			this.GridView = refrow.DataGridView as CustomDataGridView;
			BlankCount = count;
			ReferenceRow = refrow.Index;
		}
		public override void Do()
		{
			Manipulator.AddBlankRows(BlankCount);

			// Rebuilt on every Do, so a redo records the cells actually shifted this time.
			CellsToDelete.Clear();

			for (int i = 0; i < GridView.ColumnCount; i++)
			{
				// SortOrder keeps its row numbering and never moves with the content; hidden
				// columns stay with their row too. A status column moves with its row's text.
				DataGridViewColumn column = GridView.Columns[i];
				if (i == GridView.Columns["SortOrder"].Index || !column.Visible)
					continue; // skip it

				DataGridCell fromCell = new DataGridCell(ReferenceRow, i);
				CellData[fromCell] = GetCell(fromCell);

				CellsToShift = this.LowerNeighbors(fromCell, 1);

				if (CellsToShift == null || CellsToShift.Count == 0)
					continue; // this is it.

				// The first shifted cell is the one that becomes blank, and it is what undo
				// removes.
				CellsToDelete.Add(CellsToShift[0]);

				foreach (DataGridCell cell in CellsToShift)
				{
					CellData[cell] = GetCell(cell);
				}

				DoShift(1, false);
			}
		}
		public override void Undo()
		{
			base.Do();
		}
	}

	/// <summary>
	/// Swaps two groups of cells in the same column row by row; applying it twice restores the
	/// grid, so Undo simply runs Do again.
	/// </summary>
	public class SwapAlignFileEditorChange : AlignFileEditorChange
	{
		List<DataGridViewCell> mCells1;
		List<DataGridViewCell> mCells2;

		public SwapAlignFileEditorChange(DataGridViewCell c1, DataGridViewCell c2)
		{
			CustomDataGridView cdg = (CustomDataGridView)c1.DataGridView;

			mCells1 = new List<DataGridViewCell>(cdg.GroupedCellsForCell(c1));
			mCells2 = new List<DataGridViewCell>(cdg.GroupedCellsForCell(c2));
		}

		public override void Do()
		{
			DataGridView dgv = mCells1[0].DataGridView;

			System.Diagnostics.Debug.Assert(mCells1.Count == mCells2.Count);

			for (int i = 0; i < mCells1.Count; i++)
			{
				DataGridViewCell cell1 = mCells1[i];
				DataGridViewCell cell2 = mCells2[i];

				int col = cell1.ColumnIndex;
				System.Diagnostics.Debug.Assert(col == cell2.ColumnIndex);

				// The cells' contents change places, not the cells: Mono's row.Cells["Name"] fails
				// on a row whose cell was moved in from another row.
				object value = cell1.Value, tag = cell1.Tag;
				cell1.Value = cell2.Value;
				cell1.Tag = cell2.Tag;
				cell2.Value = value;
				cell2.Tag = tag;
			}
			dgv.Invalidate();
		}

		public override void Undo()
		{
			// do the same thing..
			Do();
		}
	}

	public delegate string Displayer(object value);
}
