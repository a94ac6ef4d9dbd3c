/*
 * Hosts a read-only alignment grid (sort number, source, target and status columns) and turns
 * editing and upload commands into undoable operations. OnCommand matches each command by type to
 * a handler. A handler has two modes: while the command context is in update mode it only sets
 * Enabled from a predicate over the current selection; otherwise it starts an operation on the
 * found editor, adds one or more change objects built from the selected cells, and runs it. The
 * upload handlers send rows to the editor's translation memory provider and then write each result
 * back into the rows as a property change.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using TELTATRO.AppKit;
using TELTATRO.XmlKit;

namespace TELTATRO.AlignFileEditorKit
{
	public class AlignPaneView : PaneView
	{
		int mInSetSelection = 0;
		int mDisableOperations = 0;
		CustomDataGridView mGridView = null;

		public int DisableOperations
		{
			get { return mDisableOperations; }
			set { mDisableOperations = value; }
		}

		/// <summary>
		/// Looked up through the command router on every access; the as-cast makes this null when
		/// the found editor is not an AlignFileEditor.
		/// </summary>
		public AlignFileEditor Editor
		{
			get { return (CommandRouter.FindEditor(this) as AlignFileEditor); }
		}

		public CustomDataGridView GridView
		{
			get { return mGridView; }
			set { mGridView = value; }
		}

		public int InSetSelection
		{
			get { return mInSetSelection; }
			set { mInSetSelection = value; }
		}

		/// <summary>
		/// Same router lookup as Editor, viewed through the interface that starts undoable
		/// operations.
		/// </summary>
		public IOperationOriginator OperationOriginator
		{
			get { return CommandRouter.FindEditor(this) as IOperationOriginator; }
		}

		public CoreKit.IPropertyHolder PropertyHolder
		{
			get { return CommandRouter.FindEditor(this) as CoreKit.IPropertyHolder; }
		}


		/// <summary>
		/// Users cannot add or delete rows directly, so the row count changes only through the
		/// change objects the command handlers build.
		/// </summary>
		public AlignPaneView()
		{
			Dock = DockStyle.Fill;

			GridView = new CustomDataGridView();
			Controls.Add(mGridView);
			GridView.AllowUserToResizeRows = true;
			GridView.AllowUserToResizeColumns = true;
			GridView.AllowUserToDeleteRows = false;
			GridView.AllowUserToAddRows = false;
			GridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
			GridView.Dock = DockStyle.Fill;
			GridView.Visible = true;
			// Each selection change asks the router to refresh the UI, which re-runs the handlers
			// in update mode so enablement follows the selection.
			GridView.SelectionChanged += delegate(object sender, EventArgs e) { CommandRouter.UpdateUI(this); };
			GridView.SupportsReplace = false;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#region "Load"
		/// <summary>
		/// Rows are cleared before columns, leaving an empty grid ready for LoadColumns.
		/// </summary>
		public void Clear()
		{
			GridView.Rows.Clear();
			GridView.Columns.Clear();
		}

		/// <summary>
		/// Load the correct columns.
		/// </summary>
		public virtual void LoadColumns()
		{
			// First add SortOrder Column
			GridView.AddStandardIntColumn("SortOrder", string.Empty);
			// Add source column.
			DataGridViewCellStyle sourceStyle = new DataGridViewCellStyle();
			// Wrapping, together with AllCells row auto-sizing, lets long segments grow row height
			// instead of being cut off.
			sourceStyle.WrapMode = DataGridViewTriState.True;
			DataGridViewTextBoxColumn sourceCol = new DataGridViewTextBoxColumn();
			sourceCol.DefaultCellStyle = sourceStyle;
			// Headers show the editor's language names, so Editor must already be found when
			// columns are loaded.
			sourceCol.HeaderText = XmlLanguageManager.Shared.GetName(Editor.SourceLanguage);
			sourceCol.Name = "Source";
			sourceCol.Resizable = DataGridViewTriState.True;
			sourceCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.NotSet;
			// Cells are never edited in place; text changes only through split, join, shift and
			// swap changes.
			sourceCol.ReadOnly = true;
			// Not sortable, because row order is the alignment itself: sorting would pair sources
			// with the wrong targets.
			sourceCol.SortMode = DataGridViewColumnSortMode.NotSortable;
			GridView.SetSearchable(sourceCol, true);
			GridView.Columns.Add(sourceCol);

			// Add Target Column
			DataGridViewCellStyle targetStyle = new DataGridViewCellStyle();
			targetStyle.WrapMode = DataGridViewTriState.True;
			DataGridViewTextBoxColumn targetCol = new DataGridViewTextBoxColumn();
			targetCol.DefaultCellStyle = targetStyle;
			targetCol.HeaderText = XmlLanguageManager.Shared.GetName(Editor.TargetLanguage);
			targetCol.Name = "Target";
			targetCol.Resizable = DataGridViewTriState.True;
			targetCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.NotSet;
			targetCol.ReadOnly = true;
			targetCol.SortMode = DataGridViewColumnSortMode.NotSortable;
			GridView.SetSearchable(targetCol, true);
			GridView.Columns.Add(targetCol);

			// add status column.
			DataGridViewCellStyle statusStyle = new DataGridViewCellStyle();
			statusStyle.WrapMode = DataGridViewTriState.True;
			DataGridViewTextBoxColumn statusCol = new DataGridViewTextBoxColumn();
			statusCol.DefaultCellStyle = statusStyle;
			statusCol.HeaderText = "Status";
			statusCol.Name = "Status";
			statusCol.Resizable = DataGridViewTriState.True;
			statusCol.AutoSizeMode = DataGridViewAutoSizeColumnMode.NotSet;
			statusCol.ReadOnly = true;
			statusCol.SortMode = DataGridViewColumnSortMode.NotSortable;
			GridView.SetSearchable(statusCol, true);
			GridView.Columns.Add(statusCol);

			// Added last so it follows the status column.
			GridView.AddFillerColumn();
		}

		public virtual DataGridViewRow SpawnNewRow()
		{
			// SortOrder is read after the add, so it is 1-based: the first spawned row gets 1 and
			// the third gets 3, as long as rows are only appended here.
			int rowIndex = GridView.Rows.Add();
			DataGridViewRow row = GridView.Rows[rowIndex];
			row.Cells["SortOrder"].Value = GridView.RowCount;

			return row;
		}
		#endregion
		#region "Command Handling"

		/// <summary>
		/// First matching command type wins; anything unmatched falls through to the base pane.
		/// </summary>
		public override bool OnCommand(CommandContext cc)
		{
			if (cc.Command is TELTATRO.AlignMdiEditorApi.EditAlignSwapCellsCommand)
				return OnEditAlignSwapCellsCommand(cc);
			if (cc.Command is TELTATRO.LingoMdiEditorApi.ToolsUploadStringsCommand)
				return OnToolsUploadStringsCommand(cc);
			if (cc.Command is TELTATRO.LingoMdiEditorApi.ToolsUploadAllStringsCommand)
				return OnToolsUploadAllStringsCommand(cc);
			if (cc.Command is TELTATRO.AlignMdiEditorApi.EditAlignShiftUpCommand)
				return OnEditAlignShiftUpCommand(cc);
			if (cc.Command is TELTATRO.AlignMdiEditorApi.EditAlignShiftDownCommand)
				return OnEditAlignShiftDownCommand(cc);
			if (cc.Command is TELTATRO.LingoMdiEditorApi.EditSplitSegmentCommand)
				return OnEditSplitSegmentCommand(cc);
			if (cc.Command is TELTATRO.LingoMdiEditorApi.EditJoinSegmentsCommand)
				return OnEditJoinSegmentsCommand(cc);
			if (cc.Command is TELTATRO.AlignMdiEditorApi.EditAddCellCommand)
				return OnEditAddCellCommand(cc);
			if (cc.Command is TELTATRO.AlignMdiEditorApi.EditRemoveCellCommand)
				return OnEditRemoveCellCommand(cc);
			return base.OnCommand(cc);
		}

		/// <summary>
		/// Enabled only when every selected cell is an empty Source or Target cell. For example, an
		/// empty Target cell plus any Status cell gives false.
		/// </summary>
		bool CanRemove
		{
			get
			{
				if (GridView.SelectedCells.Count == 0) return false;

				foreach (DataGridViewCell cell in GridView.SelectedCells)
				{
					if ((cell.OwningColumn.Name != "Source") && (cell.OwningColumn.Name != "Target")) return false;
					if (!string.IsNullOrEmpty((string)cell.Value)) return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Exactly one Source or Target cell whose text has at least two characters, so there is
		/// room to split; a one-character cell gives false.
		/// </summary>
		bool CanSplit
		{
			get
			{
				if (GridView.SelectedCells.Count != 1) return false;
				DataGridViewCell cell = GridView.SelectedCells[0];
				switch (cell.OwningColumn.Name)
				{
					case "Source":
					case "Target":
						if (!string.IsNullOrEmpty((string)cell.Value))
						{
							return (((string)cell.Value).Length > 1);
						}
						break;
				}
				return false;
			}
		}

		/// <summary>
		/// Returns true as soon as two cells from the same text column are seen. Selected cells are
		/// checked in enumeration order: Source plus Target gives false, Source plus Source gives
		/// true, and a cell from another column met before that point gives false.
		/// </summary>
		bool CanJoin
		{
			get
			{
				if (GridView.SelectedCells.Count <= 1) return false;
				int sources = 0;
				int targets = 0;
				foreach (DataGridViewCell cell in GridView.SelectedCells)
				{
					switch (cell.OwningColumn.Name)
					{
						case "Source":
							sources++;
							if (sources >= 2) return true;
							break;
						case "Target":
							targets++;
							if (targets >= 2) return true;
							break;
						default:
							return false;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// No selected cell may sit in row 0, since there is no row above it, and at least one
		/// selected cell must be a Source or Target cell.
		/// </summary>
		protected virtual bool CanShiftUp
		{
			get
			{
				if (GridView.SelectedCells.Count == 0) return false;
				if (!CheckRow(0)) return false;

				bool hasGoodColumns = false;

				foreach (DataGridViewCell cell in GridView.SelectedCells)
				{
					if (cell.OwningColumn.Name == "Source" || cell.OwningColumn.Name == "Target")
					{
						hasGoodColumns = true;
						break;
					}
				}

				return hasGoodColumns;
			}
		}

		/// <summary>
		/// Mirrors CanShiftUp for the last row, which has no row below it.
		/// </summary>
		protected virtual bool CanShiftDown
		{
			get
			{
				if (GridView.SelectedCells.Count == 0) return false;
				if (!CheckRow(GridView.RowCount - 1)) return false;

				bool hasGoodColumns = false;

				foreach (DataGridViewCell cell in GridView.SelectedCells)
				{
					if (cell.OwningColumn.Name == "Source" || cell.OwningColumn.Name == "Target")
					{
						hasGoodColumns = true;
						break;
					}
				}

				return hasGoodColumns;
			}
		}

		/// <summary>
		/// Two selected cells in one column are necessarily in different rows.
		/// </summary>
		protected virtual bool CanSwap
		{
			get
			{
				return (GridView.SelectedCells.Count == 2 && GridView.SelectedCells[0].ColumnIndex == GridView.SelectedCells[1].ColumnIndex);
			}
		}

		bool OnEditSplitSegmentCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = CanSplit;
				return true;
			}

			DataGridViewCell cell = GridView.SelectedCells[0];
			// The target is the cell directly below; it is null on the last row, and the split
			// change then addresses row + 1 by itself.
			DataGridViewCell targetCell = cell.RowIndex == cell.DataGridView.RowCount - 1 ? null : GridView[cell.ColumnIndex, cell.RowIndex + 1];
			int splitIndex = 0;
			using (SplitSegmentDialog dialog = new SplitSegmentDialog())
			{
				// The dialog works on the tokenized segment held in the cell's Tag, not on the
				// displayed text.
				dialog.SourceText = cell.Tag as ITokenizedString;
				dialog.ReferenceUrl = Editor.CurrentUrl;
				if (dialog.Run(this) != DialogResult.OK)
				{
					cc.Aborted = true;
					return true;
				}
				splitIndex = dialog.SplitPoint;
			}

			// A negative split point means the dialog returned OK without a location; nothing is
			// changed and no operation is started.
			if (splitIndex < 0)
			{
				UA.ReportWarning("Could not split without a location specified.");
				return true;
			}

			Operation op = OperationOriginator.StartOperation(cc.OperationName);

			// When there is no row below, or the cell below already holds text, a blank-row change
			// is added to the operation ahead of the split, so the right half does not overwrite
			// existing text.
			if (targetCell == null || !string.IsNullOrEmpty(Convert.ToString(targetCell.Value)))
			{
				AddBlankAlignFileEditorChange addBlankChange = new AddBlankAlignFileEditorChange(1, cell.OwningRow);
				op.AddChange(addBlankChange);
			}

			SplitAlignFileEditorChange change = new SplitAlignFileEditorChange(cell, targetCell, splitIndex);
			op.AddChange(change);
			op.Run();

			return true;
		}

		/// <summary>
		/// Always enabled; adds one blank-row change per distinct row that has a selected cell.
		/// </summary>
		bool OnEditAddCellCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = true;
				return true;
			}

			Operation op = OperationOriginator.StartOperation(cc.OperationName);
			foreach (DataGridViewRow row in GridView.SelectedCellRows)
			{
				AddBlankAlignFileEditorChange change = new AddBlankAlignFileEditorChange(1, row);
				op.AddChange(change);
			}

			op.Run();

			return true;
		}
		bool OnEditRemoveCellCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = CanRemove;
				return true;
			}

			Operation op = OperationOriginator.StartOperation(cc.OperationName);

			RemoveBlankAlignFileEditorChange change = new RemoveBlankAlignFileEditorChange(GridView.SelectedCells);
			op.AddChange(change);

			op.Run();

			return true;
		}

		/// <summary>
		/// The join change and a removal change built from the join's CellsToDelete list go into
		/// one operation, so both undo together.
		/// </summary>
		bool OnEditJoinSegmentsCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = CanJoin;
				return true;
			}

			Operation op = OperationOriginator.StartOperation(cc.OperationName);
			JoinAlignFileEditorChange joinChange = new JoinAlignFileEditorChange(GridView.SelectedCells);
			op.AddChange(joinChange);

			Change deleteChange = new RemoveBlankAlignFileEditorChange(joinChange.CellsToDelete);
			op.AddChange(deleteChange);

			op.Run();

			return true;
		}

		protected virtual bool OnEditAlignSwapCellsCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = CanSwap;
				return true;
			}

			Operation op = OperationOriginator.StartOperation(cc.OperationName);
			SwapAlignFileEditorChange change = new SwapAlignFileEditorChange(GridView.SelectedCells[0], GridView.SelectedCells[1]);
			op.AddChange(change);
			op.Run();

			return true;
		}

		protected virtual bool OnEditAlignShiftUpCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = CanShiftUp;
				return true;
			}

			Operation op = OperationOriginator.StartOperation(cc.OperationName);
			// A direction of -1 moves the selected content up one row; GetDisplayString is passed
			// as the displayer the change uses.
			ShiftAlignFileEditorChange change = new ShiftAlignFileEditorChange(GridView.SelectedCells, -1, GetDisplayString);
			op.AddChange(change);
			op.Run();

			return true;
		}

		protected virtual bool OnEditAlignShiftDownCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = CanShiftDown;
				return true;
			}

			Operation op = OperationOriginator.StartOperation(cc.OperationName);
			// A direction of +1 moves the selected content down one row.
			ShiftAlignFileEditorChange change = new ShiftAlignFileEditorChange(GridView.SelectedCells, 1, GetDisplayString);
			op.AddChange(change);
			op.Run();

			return true;
		}

		/// <summary>
		/// True when no cell of the given row is selected; the shift predicates use it on the first
		/// and last rows.
		/// </summary>
		bool CheckRow(int rowIndex)
		{
			foreach (DataGridViewCell cell in GridView.Rows[rowIndex].Cells)
			{
				if (cell.Selected)
					return false;
			}
			return true;
		}

		protected virtual bool OnToolsUploadStringsCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				// Counts distinct selected rows whose Status is not "Uploaded". Without a Status
				// column the count stays 0, so the command is disabled.
				int count = 0;
				if (GridView.Columns["Status"] != null)
				{
					foreach (DataGridViewRow gridRow in RowsFromCells(GridView.SelectedCells))
					{
						string status = gridRow.Cells["Status"].Value as string;
						if (status != "Uploaded")
						{
							count++;
						}
					}
				}
				cc.Enabled = count > 0 && this.Editor != null;
				return true;
			}

			// Without a translation memory provider the command is aborted and the user is told
			// why; nothing is uploaded.
			if (Editor.AssureTranslationMemoryProvider() == null)
			{
				cc.Aborted = true;
				ReportLackingTranslationMemory();
				return true;
			}

			return UploadStrings(cc, RowsFromCells(GridView.SelectedCells));
		}

		/// <summary>
		/// Yields each row once, in the order its first selected cell is met, lazily; the
		/// dictionary is used only as a seen-set and its values are ignored.
		/// </summary>
		IEnumerable RowsFromCells(DataGridViewSelectedCellCollection cells)
		{
			Dictionary<DataGridViewRow, int> done = new Dictionary<DataGridViewRow, int>(cells.Count);
			foreach (DataGridViewCell cell in cells)
			{
				DataGridViewRow row = cell.DataGridView.Rows[cell.RowIndex];
				if (!done.ContainsKey(row))
				{
					yield return row;
					done.Add(row, 0);
				}
			}
		}

		protected virtual bool OnToolsUploadAllStringsCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				int count = 0;
				if (GridView.Columns["Status"] != null)
				{
					foreach (DataGridViewRow gridRow in GridView.Rows)
					{
						string status = gridRow.Cells["Status"].Value as string;
						if (status != "Uploaded")
						{
							count++;
						}
					}
				}
				cc.Enabled = this.Editor != null && count > 0;
				return true;
			}

			if (Editor.AssureTranslationMemoryProvider() == null)
			{
				cc.Aborted = true;
				ReportLackingTranslationMemory();
				return true;
			}

			return UploadStrings(cc, GridView.Rows);
		}

		void ReportLackingTranslationMemory()
		{
			UA.ConfirmOK("Lingo needs a Translation Memory to upload to." + Environment.NewLine + "Please choose or install one from the Translation menu.");
		}

		protected virtual bool UploadStrings(CommandContext cc, IEnumerable rows)
		{
			// The provider is fetched again here; both callers have already checked that it is not
			// null.
			ITranslationMemoryController controller = Editor.AssureTranslationMemoryProvider();
			string sourceLanguage = Editor.SourceFile.Language;
			string targetLanguage = Editor.TargetFile.Language;

			LingoTranslationMemoryInterfaceKit.BatchUploadController uploader = new LingoTranslationMemoryInterfaceKit.BatchUploadController(sourceLanguage, targetLanguage, controller, OverwriteMode.Default);
			uploader.TranslationsToUpload = TranslationsToUpload(rows);

			uploader.Upload();

			// The per-row mark operations run while this outer operation is open.
			Operation op = OperationOriginator.StartOperation("Mark Uploaded");

			// The result key is used as the row number in the property path. TranslationsToUpload
			// passes row.Index, so a key of 5 marks the Status of row 5.
			foreach (KeyValuePair<int, IUploadInfo> info in uploader.Results)
			{
				RunMarkOperation(info.Key, "Status", info.Value.Status);
			}
			op.Run();

			// report
			UA.Format("Uploaded {0} new segments, updated {1} segments.  Left {2} unchanged. {3} corrected from translation memory.",
				new object[] { uploader.NewCount.ToString(), uploader.UpdatedCount.ToString(), uploader.UnchangedCount.ToString(), uploader.CorrectedCount.ToString() });

			// The summary is shown only after all rows are marked.
			UA.ConfirmOK();

			return true;
		}

		/// <summary>
		/// Lazy, so rows are read when the uploader enumerates them, not when this property is
		/// assigned.
		/// </summary>
		IEnumerable<ITranslationSuggestion> TranslationsToUpload(IEnumerable rows)
		{
			foreach (DataGridViewRow row in rows)
			{
				ITokenizedString source = row.Cells["Source"].Tag as ITokenizedString;
				ITokenizedString target = row.Cells["Target"].Tag as ITokenizedString;

				// When source and target tags do not match, both sides are rebuilt from plain
				// display text, so no tag markup is uploaded; matching pairs keep their tokens.
				if (!source.MatchesTagsWith(target))
				{
					yield return new LingoTranslationMemoryInterfaceKit.TranslationSuggestion(
						new TextUtilitiesKit.TokenizedString(source.DisplayString),
						new TextUtilitiesKit.TokenizedString(target.DisplayString),
						row.Index);
				}
				else
				{
					yield return new LingoTranslationMemoryInterfaceKit.TranslationSuggestion(source, target, row.Index);
				}
			}
		}

		/// <summary>
		/// The bag's path is the sequence "row", the row number, "attribute", the property name,
		/// applied through the editor's property holder.
		/// </summary>
		void RunMarkOperation(int row, string prop, object value)
		{
			DialogPropertyPath path = new DialogPropertyPath(new object[] { "row", row, "attribute", prop });
			string label = prop;
			// The label prefers the column header, so "Status" yields the operation name "Mark
			// Status".
			if (GridView.Columns.Contains(prop))
				label = GridView.Columns[prop].HeaderText;

			Operation op = OperationOriginator.StartOperation(string.Format("Mark {0}", label));
			CoreKit.PropertyBag bag = new CoreKit.PropertyBag();
			bag[path] = value;

			PropertyChange change = new PropertyChange(this.PropertyHolder, bag);
			op.AddChange(change);
			op.TryRunWithUI();
		}



		/// <summary>
		/// Tokenized values show their display text instead of their type name; any other value
		/// uses its ToString.
		/// </summary>
		protected virtual string GetDisplayString(object value)
		{
			if (value is ITokenizedString)
			{
				return (value as ITokenizedString).DisplayString;
			}
			return value.ToString();
		}
		#endregion
	}
}
