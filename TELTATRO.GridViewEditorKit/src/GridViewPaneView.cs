using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.GridViewEditorKit {
	/// <summary>Sets one column of one row; undo puts the value before back.</summary>
	public class SetRowColumnChange : Change {
		readonly GridViewPaneView mGrid;
		readonly int mRow;
		readonly string mAttribute;
		readonly object mNew;
		object mOld;

		public SetRowColumnChange(GridViewPaneView grid, int row, string attribute, object value) {
			mGrid = grid;
			mRow = grid.RowKey(row);
			mAttribute = attribute;
			mNew = value;
		}

		public override void Do() {
			int row = mGrid.RowOfKey(mRow);
			mOld = mGrid.Editor.GetRowColumnFor(row, mAttribute);
			mGrid.ApplyRowColumn(row, mAttribute, mNew);
		}

		public override void Undo() {
			mGrid.ApplyRowColumn(mGrid.RowOfKey(mRow), mAttribute, mOld);
		}
	}

	/// <summary>The selected rows of a grid, top to bottom, as the data the editor loaded them from.</summary>
	public class GridSelection {
		readonly GridViewPaneView mGrid;

		public GridSelection(GridViewPaneView grid) {
			mGrid = grid;
		}

		public List<object> Rows {
			get {
				GridViewEditor editor = mGrid.Editor;
				return mGrid.SelectedRows.Cast<DataGridViewRow>().OrderBy(r => r.Index)
					.Select(r => editor != null && r.Index < editor.Rows.Count ? editor.Rows[r.Index] : r.Tag).ToList();
			}
		}
	}

	/// <summary>The grid of a grid editor: rows are set through the editor, as undoable operations.</summary>
	public class GridViewPaneView : CustomDataGridView, IFindAndReplaceable {
		readonly List<string> mUniqueKeyColumns = new List<string>();
		readonly HashSet<string> mSearchable = new HashSet<string>();
		GridViewEditor mEditor;

		/// <summary>Above zero, values are set without recording an operation (while loading).</summary>
		public int DisableOperations { get; set; }
		/// <summary>Above zero while the selection is set by code: the grid does not report selection changes then.</summary>
		public int InSetSelection { get; set; }
		/// <summary>Above zero while the grid itself runs a change to its cells.</summary>
		public int InOperation { get; protected set; }
		public Pane Pane { get; set; }
		public object CutNodeImage { get; set; }
		public object CutNodeAltImage { get; set; }
		public object CutSelection { get; set; }
		public object DoubleClickedColumn { get; set; }

		/// <summary>Every grid keeps the XML a row was loaded from in a hidden first column, SourceNode; rows are deleted through the editor.</summary>
		public GridViewPaneView() {
			AllowUserToDeleteRows = false;
			Columns.Add(new DataGridViewTextBoxColumn { Name = "SourceNode", HeaderText = "", Visible = false, ReadOnly = true });
			RowTemplate = new GridViewRow();
		}

		/// <summary>
		/// A row that tells whether it is in view from the grid's layout: Mono marks a row displayed
		/// only once it has painted it, and the editors scroll until the selected row is displayed.
		/// </summary>
		class GridViewRow : DataGridViewRow {
			/// <summary>The row's place as loaded, which a sort does not change.</summary>
			public int SourceIndex;

			/// <summary>
			/// The height the text of the shown cells needs in their column's width, at least the
			/// minimum (Mono measures hidden cells too, by the grid's font, and sets the height past
			/// the minimum).
			/// </summary>
			public override int GetPreferredHeight(int rowIndex, DataGridViewAutoSizeRowMode autoSizeRowMode, bool fixedWidth) {
				if (DataGridView == null || rowIndex < 0)
					return Math.Max(base.GetPreferredHeight(rowIndex, autoSizeRowMode, fixedWidth), MinimumHeight);
				int height = MinimumHeight;
				foreach (DataGridViewCell cell in DataGridView.Rows[rowIndex].Cells) {
					string text = cell.OwningColumn.Visible ? Convert.ToString(cell.FormattedValue) : null;
					if (string.IsNullOrEmpty(text))
						continue;
					DataGridViewCellStyle style = cell.InheritedStyle;
					TextFormatFlags flags = style.WrapMode == DataGridViewTriState.True ? TextFormatFlags.WordBreak : TextFormatFlags.SingleLine;
					System.Drawing.Size size = TextRenderer.MeasureText(text, style.Font, new System.Drawing.Size(Math.Max(1, cell.OwningColumn.Width - 6), int.MaxValue), flags);
					height = Math.Max(height, size.Height + 9);
				}
				return height;
			}

			public override bool Displayed {
				get {
					DataGridView grid = DataGridView;
					if (grid == null || Index < 0)
						return base.Displayed;
					int first = grid.FirstDisplayedScrollingRowIndex;
					if (!grid.Visible || !Visible || first < 0 || Index < first)
						return false;
					// The first row in view counts as shown even when the grid is too low to show it whole.
					if (Index == first)
						return true;
					int top = grid.ColumnHeadersVisible ? grid.ColumnHeadersHeight : 0;
					for (int i = first; i < Index; i++)
						if (grid.Rows[i].Visible)
							top += grid.Rows[i].Height;
					return top < grid.ClientSize.Height;
				}
			}
		}

		/// <summary>
		/// Rows are at least as high as the cell font needs: Mono draws no text at all in a row too
		/// low for its font, and sizes rows to their text by the grid's own font.
		/// </summary>
		protected override void OnDefaultCellStyleChanged(EventArgs e) {
			base.OnDefaultCellStyleChanged(e);
			System.Drawing.Font font = DefaultCellStyle.Font;
			if (font != null && RowTemplate.MinimumHeight < font.Height + 9) {
				RowTemplate.MinimumHeight = font.Height + 9;
				RowTemplate.Height = font.Height + 9;
			}
		}

		/// <summary>
		/// The first row in view. Mono's grid keeps the row it is given without scrolling to it and
		/// does not follow a scroll: here the view is scrolled to the row, through the grid's scroll bar.
		/// </summary>
		public new int FirstDisplayedScrollingRowIndex {
			get { return base.FirstDisplayedScrollingRowIndex; }
			set {
				base.FirstDisplayedScrollingRowIndex = value;
				ScrollBar bar = VerticalScrollBar;
				int offset = Math.Max(0, Math.Min(Rows.Cast<DataGridViewRow>().Take(value).Where(r => r.Visible).Sum(r => r.Height), bar.Maximum - bar.LargeChange + 1));
				if (offset != VerticalScrollingOffset) {
					var scroll = new ScrollEventArgs(ScrollEventType.ThumbPosition, bar.Value, offset, ScrollOrientation.VerticalScroll);
					bar.Value = offset;
					// The grid follows its scroll bar's Scroll event only.
					typeof(ScrollBar).GetMethod("OnScroll", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(bar, new object[] { scroll });
				}
				// Mono stops where the last row is in view whole: in a grid beside one whose horizontal scroll bar makes its
				// view lower, a row short of that one's. The row given comes first as far as a view a scroll bar lower goes.
				System.Reflection.FieldInfo first = typeof(DataGridView).GetField("first_row_index", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
				if (first != null && (int)first.GetValue(this) < value && Rows.Cast<DataGridViewRow>().Skip(value - 1).Where(r => r.Visible).Sum(r => r.Height)
					> ClientSize.Height - (ColumnHeadersVisible ? ColumnHeadersHeight : 0) - SystemInformation.HorizontalScrollBarHeight) {
					first.SetValue(this, value);
					base.FirstDisplayedScrollingRowIndex = value;
					Invalidate();
				}
			}
		}

		/// <summary>
		/// A vertical scroll is reported as one, by the first row in view, which the grid keeps (Mono
		/// reports it as horizontal, by the offset in pixels, which it has already applied).
		/// </summary>
		protected override void OnScroll(ScrollEventArgs e) {
			if (e.ScrollOrientation == ScrollOrientation.VerticalScroll || e.NewValue == VerticalScrollingOffset) {
				e = new ScrollEventArgs(e.Type, RowAtOffset(e.OldValue), RowAtOffset(e.NewValue), ScrollOrientation.VerticalScroll);
				base.FirstDisplayedScrollingRowIndex = e.NewValue;
			}
			base.OnScroll(e);
		}

		/// <summary>The row at an offset, no further than the first row of the last page, where Mono stops (a move to the last row scrolls past the rows).</summary>
		int RowAtOffset(int offset) {
			int y = 0, last = RowCount - Math.Max(1, DisplayedRowCount(false));
			foreach (DataGridViewRow row in Rows)
				if (row.Visible && (y += row.Height) > offset)
					return Math.Min(row.Index, last);
			return last;
		}

		protected override void OnSelectionChanged(EventArgs e) {
			if (InSetSelection == 0)
				base.OnSelectionChanged(e);
		}

		/// <summary>Rows loaded by code come unselected (Mono selects the first row added to a shown grid).</summary>
		protected override void OnRowsAdded(DataGridViewRowsAddedEventArgs e) {
			base.OnRowsAdded(e);
			for (int i = e.RowIndex; i < e.RowIndex + e.RowCount; i++)
				((GridViewRow)Rows[i]).SourceIndex = i;
			if (InSetSelection > 0 && SelectedCells.Count > 0)
				ClearSelection();
		}

		public GridViewEditor Editor {
			get { return mEditor ?? CommandRouter.FindEditor(this) as GridViewEditor; }
			set { mEditor = value; }
		}

		public List<string> UniqueKeyColumns {
			get { return mUniqueKeyColumns; }
		}

		public void SetSearchable(DataGridViewColumn column, bool searchable) {
			if (searchable)
				mSearchable.Add(column.Name);
			else
				mSearchable.Remove(column.Name);
		}

		public bool IsSearchable(DataGridViewColumn column) {
			return mSearchable.Contains(column.Name);
		}

		/// <summary>The place as loaded (the editor's row index) of the row shown at a place, whatever the sort.</summary>
		public virtual int DisplayIndex2SrcIndex(int displayrow) {
			return ((GridViewRow)Rows[displayrow]).SourceIndex;
		}

		public virtual int SourceIndex2DisplayIndex(int srcrow) {
			DataGridViewRow row = Rows.Cast<DataGridViewRow>().FirstOrDefault(r => ((GridViewRow)r).SourceIndex == srcrow);
			return row == null ? srcrow : row.Index;
		}

		/// <summary>What a change keeps of the row it sets, so that Undo finds the row whatever the sort since: here rows are set by their place as loaded.</summary>
		public virtual int RowKey(int row) {
			return row;
		}

		/// <summary>The row a change sets, from what it kept.</summary>
		public virtual int RowOfKey(int key) {
			return key;
		}

		/// <summary>Shows a value the editor holds at a "row/N/attribute/Name" path (N the row's place as loaded).</summary>
		public virtual void SetPath(PropertyPath path, object val) {
			object row, attribute;
			int index;
			if (path.Count < 4 || !path.TryGetAt(1, out row) || !path.TryGetAt(3, out attribute) || !int.TryParse(Convert.ToString(row), out index))
				return;
			string column = Editor.MapPropertyToColumn(attribute.ToString());
			index = SourceIndex2DisplayIndex(index);
			if (Columns.Contains(column) && index >= 0 && index < RowCount)
				this[column, index].Value = val;
		}

		/// <summary>A column of a row as the editor holds it.</summary>
		public object GetRowColumnValue(int row, string attribute) {
			return Editor.GetRowColumnFor(row, attribute);
		}

		/// <summary>Sets a column of a row through the editor and shows it, recording nothing.</summary>
		public void SetRowColumnValue(int row, string attribute, object value) {
			ApplyRowColumn(row, attribute, value);
		}

		internal void ApplyRowColumn(int row, string attribute, object value) {
			object shown = Editor.SetRowColumnFor(row, attribute, value);
			SetPath(GridViewEditor.RowPath(row, attribute), shown);
		}

		/// <summary>
		/// Sets a column of a row through the editor. Inside an open operation the change joins
		/// it; else it runs as an operation of its own. While operations are disabled the value is
		/// set and nothing is recorded.
		/// </summary>
		public void RunSetOperation(int rowIndex, string attribute, object value) {
			GridViewEditor editor = Editor;
			if (DisableOperations > 0) {
				ApplyRowColumn(rowIndex, attribute, value);
				return;
			}
			SetRowColumnChange change = new SetRowColumnChange(this, rowIndex, attribute, value);
			Operation current = editor.OperationManager.CurrentOperation;
			if (current != null) {
				current.AddChange(change);
				return;
			}
			Operation op = editor.StartOperation(attribute);
			op.AddChange(change);
			op.Run();
		}

		FindSelection mCurrentFind;
		readonly List<FindSelection> mFindResults = new List<FindSelection>();

		/// <summary>Where a search began; a new search starts at the top when there is none.</summary>
		public FindSelection FindAndReplaceStartSelection { get; set; }

		/// <summary>The hits of the last FindAll.</summary>
		public List<FindSelection> FindResults {
			get { return mFindResults; }
		}

		/// <summary>The first part of a hit's path: 1 for a grid with a Source column, 2 for the others.</summary>
		int FindTopic {
			get { return Columns.Contains("Source") ? 1 : 2; }
		}

		FindSelection FindFrom(int row, int column, FindAndReplaceContext fc) {
			Regex pattern = fc.Pattern;
			for (int r = row; r < RowCount; r++) {
				for (int c = r == row ? column : 0; c < ColumnCount; c++) {
					if (!IsSearchable(Columns[c]))
						continue;
					object v = this[c, r].Value;
					Match m = v == null ? null : pattern.Match(v.ToString());
					if (m != null && m.Success && m.Length > 0)
						return new FindSelection(new NodeRange { FromPath = new[] { FindTopic, r, c }, FromOffset = m.Index, Length = m.Length });
				}
			}
			return null;
		}

		/// <summary>The next row holding the phrase, selected; null after the last one.</summary>
		public FindSelection Find(FindAndReplaceContext fc) {
			int row = 0, column = 0;
			FindSelection from = mCurrentFind ?? FindAndReplaceStartSelection;
			if (from != null) {
				row = from.NodeRange.FromPath[1];
				column = from.NodeRange.FromPath[2] + 1;
				if (mCurrentFind != null) {
					row++;
					column = 0;
				}
			}
			FindSelection sel = FindFrom(row, column, fc);
			mCurrentFind = sel;
			if (sel != null)
				HighlightFindSelection(CellFromSelection(sel), sel);
			return sel;
		}

		public void FindAll(Url url, FindAndReplaceContext fc) {
			mFindResults.Clear();
			for (FindSelection sel = FindFrom(0, 0, fc); sel != null; sel = FindFrom(sel.NodeRange.FromPath[1] + 1, 0, fc)) {
				mFindResults.Add(sel);
				fc.Results.Add(new Url(url) { Tag = sel });
			}
		}

		public DataGridViewCell CellFromSelection(FindSelection sel) {
			int r = sel.NodeRange.FromPath[1], c = sel.NodeRange.FromPath[2];
			return r < RowCount && c < ColumnCount ? this[c, r] : null;
		}

		public void HighlightFindSelection(DataGridViewCell cell, FindSelection sel) {
			if (cell == null)
				return;
			ClearSelection();
			cell.OwningRow.Selected = true;
			CurrentCell = cell;
		}

		public void ClearCurrentFindSelection() {
			mCurrentFind = null;
		}

		public FindSelection GetCurrentFindSelection() {
			return mCurrentFind;
		}

		public void SetStartFindSelection() {
			FindAndReplaceStartSelection = mCurrentFind;
		}

		public IFindAndReplaceable NextFindAndReplaceable { get; set; }

		/// <summary>Replaces the phrase in the cell of the current hit.</summary>
		public virtual void Replace(FindAndReplaceContext fc) {
			if (!SupportsReplace || mCurrentFind == null)
				return;
			DataGridViewCell cell = CellFromSelection(mCurrentFind);
			if (cell != null && cell.Value != null)
				RunSetOperation(cell.RowIndex, cell.OwningColumn.Name, fc.Pattern.Replace(cell.Value.ToString(), fc.ReplacePhrase ?? string.Empty, 1, mCurrentFind.NodeRange.FromOffset));
		}

		public virtual int ReplaceAll(FindAndReplaceContext fc) {
			if (!SupportsReplace)
				return 0;
			int count = 0;
			ClearCurrentFindSelection();
			Operation op = Editor.OperationManager.CurrentOperation == null ? Editor.StartOperation(string.Format("Replace All \"{0}\"", fc.Phrase)) : null;
			for (FindSelection sel = Find(fc); sel != null; sel = Find(fc)) {
				DataGridViewCell cell = CellFromSelection(sel);
				string text = cell.Value.ToString();
				count += fc.Pattern.Matches(text).Count;
				RunSetOperation(cell.RowIndex, cell.OwningColumn.Name, fc.Pattern.Replace(text, fc.ReplacePhrase ?? string.Empty));
			}
			if (op != null)
				op.TryRunWithUI();
			return count;
		}

		public GridSelection Selection {
			get { return new GridSelection(this); }
		}

		/// <summary>Deletes the entries of the selected rows through the editor, as one operation.</summary>
		public void Delete() {
			Editor.DeleteRows(SelectedRows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Index).ToList());
		}

		/// <summary>The Delete key runs Delete (the editor's), not the grid's own row deletion, which would leave the entries in the document.</summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
			if (keyData == Keys.Delete && !IsCurrentCellInEditMode && CommandRouter.TryInvoke(this, this, new EditDeleteCommand()))
				return true;
			return base.ProcessCmdKey(ref msg, keyData);
		}

		/// <summary>What the selection gives the clipboard in a format; the grid's own text by default.</summary>
		public virtual object ProvideData(string format) {
			DataObject data = GetClipboardContent();
			return data == null ? null : data.GetData(format);
		}

		protected override bool OnEditCopyCommand(CommandContext cc) {
			if (cc.InUpdate)
				return base.OnEditCopyCommand(cc);
			object text = ProvideData(DataFormats.UnicodeText);
			if (text != null)
				Clipboard.SetText(text.ToString());
			return true;
		}
	}
}
