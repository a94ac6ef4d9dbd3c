using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using TELTATRO;
using TELTATRO.AppKit;
using TELTATRO.GridViewEditorKit;

namespace TELTATRO.AlignFileEditorKit
{
	/// <summary>
	/// A change to the cells of an align grid. Cells are kept by address (row, column), since
	/// rows move while changes are done and undone; CellData holds the values a change moves.
	/// The cells of a grid editor's grid are read and written through the editor.
	/// </summary>
	public abstract class AlignFileEditorChange : Change
	{
		readonly Dictionary<DataGridCell, object> mCellData = new Dictionary<DataGridCell, object>();

		public CustomDataGridView GridView { get; set; }

		protected Dictionary<DataGridCell, object> CellData
		{
			get { return mCellData; }
		}

		/// <summary>The cells a shift moves, top to bottom.</summary>
		protected List<DataGridCell> CellsToShift { get; set; }

		protected ISegmentManipulator Manipulator
		{
			get { return CommandRouter.FindEditor(GridView) as ISegmentManipulator; }
		}

		protected DataGridCell ComputeAddress(DataGridViewCell cell)
		{
			return new DataGridCell(cell.RowIndex, cell.ColumnIndex);
		}

		protected object GetCell(DataGridCell cell)
		{
			GridViewPaneView pv = GridView as GridViewPaneView;
			if (pv != null && pv.Editor != null)
				return pv.GetRowColumnValue(cell.RowNumber, GridView.Columns[cell.ColumnNumber].Name);
			DataGridViewCell c = GridView[cell.ColumnNumber, cell.RowNumber];
			return c.Tag ?? c.Value ?? string.Empty;
		}

		protected void SetCell(DataGridCell cell, object value)
		{
			// An emptied status cell (an enum column) gets the status-less value.
			Type type = GridView.Columns[cell.ColumnNumber].ValueType;
			if (type != null && type.IsEnum && string.Empty.Equals(value))
				value = Activator.CreateInstance(type);
			GridViewPaneView pv = GridView as GridViewPaneView;
			if (pv != null && pv.Editor != null)
			{
				pv.SetRowColumnValue(cell.RowNumber, GridView.Columns[cell.ColumnNumber].Name, value);
				return;
			}
			DataGridViewCell c = GridView[cell.ColumnNumber, cell.RowNumber];
			// Text set in a cell is a segment as well, so an emptied cell still holds an (empty) segment.
			ITokenizedString ts = value as ITokenizedString ?? (value is string ? new TELTATRO.TextUtilitiesKit.TokenizedString((string)value) : null);
			c.Tag = ts;
			c.Value = ts != null ? ts.DisplayString : value;
		}

		/// <summary>The cells of the column from offset rows below the cell to the last row.</summary>
		protected List<DataGridCell> LowerNeighbors(DataGridCell from, int offset)
		{
			List<DataGridCell> list = new List<DataGridCell>();
			for (int r = from.RowNumber + offset; r < GridView.RowCount; r++)
				list.Add(new DataGridCell(r, from.ColumnNumber));
			return list;
		}

		/// <summary>
		/// Moves the values of CellsToShift (as kept in CellData) count rows down, leaving the
		/// first cells blank, or up, leaving the last ones blank.
		/// </summary>
		protected void DoShift(int count, bool up)
		{
			if (CellsToShift == null || CellsToShift.Count == 0)
				return;
			foreach (DataGridCell cell in CellsToShift)
			{
				int to = up ? cell.RowNumber - count : cell.RowNumber + count;
				if (to >= 0 && to < GridView.RowCount)
					SetCell(new DataGridCell(to, cell.ColumnNumber), CellData[cell]);
			}
			IEnumerable<DataGridCell> emptied = up ? CellsToShift.Skip(Math.Max(0, CellsToShift.Count - count)) : CellsToShift.Take(count);
			foreach (DataGridCell cell in emptied.ToList())
				SetCell(cell, string.Empty);
		}
	}

	/// <summary>Cell addresses together with the grid they are in.</summary>
	public class GridCellList : List<DataGridCell>
	{
		public CustomDataGridView GridView { get; set; }
	}

	/// <summary>
	/// Removes blank cells: the cells below each move up one row. Rows left blank at the end are
	/// removed. Undo puts the cells back where they were.
	/// </summary>
	public class RemoveBlankAlignFileEditorChange : AlignFileEditorChange
	{
		List<DataGridCell> mCellsToDelete = new List<DataGridCell>();
		readonly Dictionary<DataGridCell, object> mDeleted = new Dictionary<DataGridCell, object>();

		protected RemoveBlankAlignFileEditorChange()
		{
		}

		public RemoveBlankAlignFileEditorChange(DataGridViewSelectedCellCollection cells)
		{
			foreach (DataGridViewCell c in cells)
			{
				GridView = c.DataGridView as CustomDataGridView;
				mCellsToDelete.Add(ComputeAddress(c));
			}
		}

		/// <summary>Removes cells another change lists; a GridCellList also names their grid.</summary>
		public RemoveBlankAlignFileEditorChange(List<DataGridCell> cellsToDelete)
		{
			mCellsToDelete = cellsToDelete;
			if (cellsToDelete is GridCellList)
				GridView = ((GridCellList)cellsToDelete).GridView;
		}

		public RemoveBlankAlignFileEditorChange(List<DataGridCell> cellsToDelete, CustomDataGridView grid)
		{
			mCellsToDelete = cellsToDelete;
			GridView = grid;
		}

		public int BlankCount { get; set; }

		public List<DataGridCell> CellsToDelete
		{
			get { return mCellsToDelete; }
		}

		public override void Do()
		{
			if (GridView == null)
				return;
			mDeleted.Clear();
			foreach (var column in CellsToDelete.GroupBy(c => c.ColumnNumber))
			{
				var cells = column.OrderByDescending(c => c.RowNumber).ToList();
				foreach (DataGridCell cell in cells)
				{
					mDeleted[cell] = GetCell(cell);
					CellsToShift = LowerNeighbors(cell, 1);
					foreach (DataGridCell c in CellsToShift)
						CellData[c] = GetCell(c);
					if (CellsToShift.Count == 0)
						SetCell(cell, string.Empty);
					DoShift(1, true);
				}
			}
			// Undo adds back as many rows as were removed here.
			BlankCount = Manipulator != null ? Manipulator.RemoveBlankRows() : 0;
		}

		public override void Undo()
		{
			if (GridView == null)
				return;
			if (Manipulator != null && BlankCount > 0)
				Manipulator.AddBlankRows(BlankCount);
			foreach (var column in CellsToDelete.GroupBy(c => c.ColumnNumber))
			{
				foreach (DataGridCell cell in column.OrderBy(c => c.RowNumber))
				{
					CellsToShift = LowerNeighbors(cell, 0);
					CellsToShift.RemoveAt(CellsToShift.Count - 1);
					foreach (DataGridCell c in CellsToShift)
						CellData[c] = GetCell(c);
					DoShift(1, false);
					object value;
					SetCell(cell, mDeleted.TryGetValue(cell, out value) ? value : string.Empty);
				}
			}
		}
	}

	/// <summary>
	/// Joins the selected cells of each column into the topmost one; the others are left blank
	/// and listed in CellsToDelete (filled here, before the operation runs).
	/// </summary>
	public class JoinAlignFileEditorChange : AlignFileEditorChange
	{
		readonly GridCellList mCellsToDelete = new GridCellList();
		readonly List<DataGridCell> mTargets = new List<DataGridCell>();
		readonly Dictionary<DataGridCell, object> mBefore = new Dictionary<DataGridCell, object>();

		public JoinAlignFileEditorChange(DataGridViewSelectedCellCollection cells)
		{
			var addresses = new List<DataGridCell>();
			foreach (DataGridViewCell c in cells)
			{
				GridView = c.DataGridView as CustomDataGridView;
				if (c.OwningColumn.Name != "SortOrder" && c.Visible)
					addresses.Add(ComputeAddress(c));
			}
			foreach (var column in addresses.GroupBy(c => c.ColumnNumber))
			{
				var ordered = column.OrderBy(c => c.RowNumber).ToList();
				if (ordered.Count < 2)
					continue;
				// Text is joined; a status column (an enum) is not: the top row keeps its status, and
				// the statuses of the rows below move up with their text.
				Type type = GridView.Columns[column.Key].ValueType;
				if (type == null || !type.IsEnum)
					mTargets.Add(ordered[0]);
				mCellsToDelete.AddRange(ordered.Skip(1));
			}
			mCellsToDelete.GridView = GridView;
		}

		public List<DataGridCell> CellsToDelete
		{
			get { return mCellsToDelete; }
		}

		public override void Do()
		{
			mBefore.Clear();
			foreach (DataGridCell target in mTargets)
			{
				var parts = new[] { target }.Concat(mCellsToDelete.Where(c => c.ColumnNumber == target.ColumnNumber).OrderBy(c => c.RowNumber)).ToList();
				ITokenizedString joined = null;
				foreach (DataGridCell part in parts)
				{
					object value = GetCell(part);
					mBefore[part] = value;
					ITokenizedString ts = value as ITokenizedString ?? TELTATRO.TextUtilitiesKit.TokenizedString.Create(Convert.ToString(value));
					if (joined == null)
						joined = ts;
					else
						joined = joined.Append(TELTATRO.TextUtilitiesKit.TokenizedString.Create(" ")).Append(ts);
				}
				SetCell(target, joined);
				foreach (DataGridCell part in parts.Skip(1))
					SetCell(part, string.Empty);
			}
			GridView.Invalidate();
		}

		public override void Undo()
		{
			foreach (var kv in mBefore)
				SetCell(kv.Key, kv.Value);
			GridView.Invalidate();
		}
	}

	/// <summary>
	/// Moves the selected Source and Target cells one row up (direction -1) or down (1): each
	/// changes places with its neighbour, so a block of cells moves and the cell beside it goes to
	/// its other end. Undo makes the same exchanges in the reverse order.
	/// </summary>
	public class ShiftAlignFileEditorChange : AlignFileEditorChange
	{
		readonly List<KeyValuePair<DataGridCell, DataGridCell>> mExchanges = new List<KeyValuePair<DataGridCell, DataGridCell>>();
		readonly Displayer mDisplayer;

		public ShiftAlignFileEditorChange(DataGridViewSelectedCellCollection cells, int direction, Displayer displayer)
		{
			mDisplayer = displayer;
			var addresses = new List<DataGridCell>();
			foreach (DataGridViewCell c in cells)
			{
				GridView = c.DataGridView as CustomDataGridView;
				if (c.OwningColumn.Name == "Source" || c.OwningColumn.Name == "Target")
					addresses.Add(ComputeAddress(c));
			}
			// Moving up, the top cell goes first; moving down, the bottom one.
			var ordered = direction < 0 ? addresses.OrderBy(c => c.RowNumber) : addresses.OrderByDescending(c => c.RowNumber);
			foreach (DataGridCell cell in ordered)
				mExchanges.Add(new KeyValuePair<DataGridCell, DataGridCell>(cell, new DataGridCell(cell.RowNumber + direction, cell.ColumnNumber)));
		}

		void Exchange(KeyValuePair<DataGridCell, DataGridCell> exchange)
		{
			object first = GetCell(exchange.Key);
			object second = GetCell(exchange.Value);
			Put(exchange.Key, second);
			Put(exchange.Value, first);
		}

		void Put(DataGridCell cell, object value)
		{
			SetCell(cell, value);
			if (mDisplayer != null && !(GridView is GridViewPaneView))
				GridView[cell.ColumnNumber, cell.RowNumber].Value = mDisplayer(value);
		}

		public override void Do()
		{
			foreach (var exchange in mExchanges)
				Exchange(exchange);
			GridView.Invalidate();
		}

		public override void Undo()
		{
			for (int i = mExchanges.Count - 1; i >= 0; i--)
				Exchange(mExchanges[i]);
			GridView.Invalidate();
		}
	}
}
