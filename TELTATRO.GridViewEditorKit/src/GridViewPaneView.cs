using System;
using System.Collections.Generic;
using System.Linq;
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
			mRow = row;
			mAttribute = attribute;
			mNew = value;
		}

		public override void Do() {
			mOld = mGrid.Editor.GetRowColumnFor(mRow, mAttribute);
			mGrid.ApplyRowColumn(mRow, mAttribute, mNew);
		}

		public override void Undo() {
			mGrid.ApplyRowColumn(mRow, mAttribute, mOld);
		}
	}

	/// <summary>The grid of a grid editor: rows are set through the editor, as undoable operations.</summary>
	public class GridViewPaneView : CustomDataGridView {
		readonly List<string> mUniqueKeyColumns = new List<string>();
		readonly HashSet<string> mSearchable = new HashSet<string>();
		GridViewEditor mEditor;

		/// <summary>Above zero, values are set without recording an operation (while loading).</summary>
		public int DisableOperations { get; set; }
		/// <summary>Above zero while the selection is set by code.</summary>
		public int InSetSelection { get; set; }
		/// <summary>Above zero while the grid itself runs a change to its cells.</summary>
		public int InOperation { get; protected set; }
		public Pane Pane { get; set; }
		public object CutNodeImage { get; set; }
		public object CutNodeAltImage { get; set; }
		public object CutSelection { get; set; }
		public object DoubleClickedColumn { get; set; }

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

		public virtual int DisplayIndex2SrcIndex(int displayrow) {
			return displayrow;
		}

		public virtual int SourceIndex2DisplayIndex(int srcrow) {
			return srcrow;
		}

		/// <summary>Shows a value the editor holds at a "row/N/attribute/Name" path.</summary>
		public virtual void SetPath(PropertyPath path, object val) {
			object row, attribute;
			int index;
			if (path.Count < 4 || !path.TryGetAt(1, out row) || !path.TryGetAt(3, out attribute) || !int.TryParse(Convert.ToString(row), out index))
				return;
			string column = Editor.MapPropertyToColumn(attribute.ToString());
			if (Columns.Contains(column) && index >= 0 && index < RowCount)
				this[column, index].Value = val;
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

		public object Selection {
			get { return SelectedRows; }
		}

		/// <summary>Removes the selected rows.</summary>
		public void Delete() {
			foreach (DataGridViewRow row in SelectedRows.Cast<DataGridViewRow>().ToList())
				if (!row.IsNewRow)
					Rows.Remove(row);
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
