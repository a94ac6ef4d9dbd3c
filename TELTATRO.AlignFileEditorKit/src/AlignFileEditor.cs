/*
 * Edits one file pair of an align project in a grid with Source, Target and Status columns. Open
 * copies the pair's segments into rows, keeping each tokenized string in the cell's Tag and its
 * display text in Value. Save copies the rows back into the pair in grid order and saves the whole
 * project. The Modified counter drives the title's asterisk, the Save command's enabled state and
 * the close prompt. Other code reaches single cells through row/N/attribute/Column property paths,
 * and the segment methods add or trim blank rows at the end of the grid.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.TextUtilitiesKit;

namespace TELTATRO.AlignFileEditorKit
{
	/// <summary>
	/// The document window of one file pair of an align project: the source and target segments
	/// side by side in an AlignPaneView, changed by undoable operations and saved into the project.
	/// </summary>
	public class AlignFileEditor : Editor, IOperationOriginator, IPropertyHolder, ISegmentManipulator, IModifiable
	{
		/// <summary>
		/// The view is created with the editor, and every row operation goes through its GridView.
		/// </summary>
		readonly AlignPaneView mPaneView = new AlignPaneView();

		public AlignFileEditor(AlignProject project, AlignFilePair pair)
		{
			Project = project;
			Pair = pair;
			mPaneView.OwnerEditor = this;
			Controls.Add(mPaneView);
		}

		public AlignProject Project { get; private set; }
		public AlignFilePair Pair { get; private set; }
		/// <summary>
		/// Zero means nothing is unsaved, and any other value counts as modified. Open and a
		/// successful Save reset it to zero; nothing in this class increases it.
		/// </summary>
		public int Modified { get; set; }

		public AlignPaneView PaneView
		{
			get { return mPaneView; }
		}

		public AlignFile SourceFile
		{
			get { return Pair.SourceFile; }
		}

		public AlignFile TargetFile
		{
			get { return Pair.TargetFile; }
		}

		public string SourceLanguage
		{
			get { return SourceFile.Language; }
		}

		public string TargetLanguage
		{
			get { return TargetFile.Language; }
		}

		public override IUrl CurrentUrl
		{
			get { return SourceFile.Url; }
		}

		public override string Title
		{
			// For example, a.en.txt and a.ja.txt with Modified at 2 give "a.en.txt - a.ja.txt *".
			get { return SourceFile.Url.Name + " - " + TargetFile.Url.Name + (Modified != 0 ? " *" : ""); }
		}

		/// <summary>Shows the pair's segments; the undo history starts over.</summary>
		public void Open()
		{
			// The grid is cleared and its columns loaded first, because the rows made below look
			// up their Source, Target and Status cells by name.
			mPaneView.Clear();
			mPaneView.LoadColumns();
			foreach (AlignSegmentPair s in Pair.Segments)
			{
				DataGridViewRow row = mPaneView.SpawnNewRow();
				SetCell(row.Cells["Source"], s.Source);
				SetCell(row.Cells["Target"], s.Target);
				row.Cells["Status"].Value = s.Status;
			}
			OperationManager.Clear();
			// The freshly loaded rows match the pair, so nothing is unsaved.
			Modified = 0;
		}

		/// <summary>
		/// Keeping the tokenized string in Tag lets Save recover it whole; Value holds only the
		/// DisplayString that the grid shows.
		/// </summary>
		static void SetCell(DataGridViewCell cell, ITokenizedString value)
		{
			cell.Tag = value;
			cell.Value = value.DisplayString;
		}

		static ITokenizedString CellText(DataGridViewCell cell)
		{
			// When Tag holds no ITokenizedString, the cell's Value text is wrapped in a new
			// TokenizedString instead.
			return cell.Tag as ITokenizedString ?? new TokenizedString(cell.Value as string);
		}

		/// <summary>Keeps the rows as the pair's segments and saves the project.</summary>
		public bool Save()
		{
			// The pair's list is rebuilt from the grid in row order, so rows added, removed or
			// moved become the saved segments. Status is read as text and is null when the cell
			// holds no string.
			Pair.Segments.Clear();
			foreach (DataGridViewRow row in mPaneView.GridView.Rows)
				Pair.Segments.Add(new AlignSegmentPair { Source = CellText(row.Cells["Source"]), Target = CellText(row.Cells["Target"]), Status = row.Cells["Status"].Value as string });
			// Only I/O and access errors are caught and reported. In that case the pair already
			// holds the grid's rows, Modified keeps its value and false is returned. Any other
			// exception propagates.
			try
			{
				Project.Save();
			}
			catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
			{
				UA.ReportWarning(string.Format("Unable to save {0}.\n\n{1}", Project.Url.ToUIString(), e.Message));
				return false;
			}
			Modified = 0;
			return true;
		}

		public override bool PerformClose()
		{
			if (Modified == 0)
				return true;
			// Yes returns Save's result, so a failed save keeps the editor open. No closes without
			// saving, and Cancel or any other answer returns false.
			switch (UA.ConfirmYesNoCancel(string.Format("Save the alignment of {0}?", SourceFile.Url.Name)))
			{
				case DialogResult.Yes:
					return Save();
				case DialogResult.No:
					return true;
			}
			return false;
		}

		/// <summary>The grid answers first, then its pane, then this editor.</summary>
		public override IResponder GetFirstResponder()
		{
			return mPaneView.GridView;
		}

		/// <summary>
		/// Each handled command returns true in both passes: the update pass only sets cc.Enabled,
		/// and the run pass acts. A failed save is reported through cc.Failed.
		/// </summary>
		public override bool OnCommand(CommandContext cc)
		{
			if (cc.Command is FileSaveCommand)
			{
				if (cc.InUpdate)
					cc.Enabled = Modified != 0;
				else if (!Save())
					cc.Failed = true;
				return true;
			}
			if (cc.Command is EditUndoCommand)
			{
				if (cc.InUpdate)
					cc.Enabled = OperationManager.CanUndo;
				else
					OperationManager.Undo();
				return true;
			}
			if (cc.Command is EditRedoCommand)
			{
				if (cc.InUpdate)
					cc.Enabled = OperationManager.CanRedo;
				else
					OperationManager.Redo();
				return true;
			}
			return base.OnCommand(cc);
		}

		#region IPropertyHolder: "row/N/attribute/Column"

		DataGridViewCell CellAt(PropertyPath path)
		{
			int row;
			// A path needs at least four parts: "row", the row index, a third part that is not
			// checked, and a column name. For example, row/3/attribute/Status gives the Status
			// cell of the fourth row. A negative, out-of-range or non-numeric index, or an unknown
			// column, gives null.
			if (path.Count < 4 || path[0] != "row" || !int.TryParse(path[1], out row) || row < 0 || row >= mPaneView.GridView.RowCount || !mPaneView.GridView.Columns.Contains(path[3]))
				return null;
			return mPaneView.GridView[path[3], row];
		}

		public object TryGetProperty(PropertyPath path, object defaultValue)
		{
			DataGridViewCell cell = CellAt(path);
			// This returns the displayed Value, not the tokenized string kept in Tag.
			return cell == null ? defaultValue : cell.Value;
		}

		/// <summary>An upload's result shows as the row's status: "Uploaded" when the memory holds the pair.</summary>
		public void SetProperty(PropertyPath path, object value)
		{
			DataGridViewCell cell = CellAt(path);
			// A path that names no cell is ignored without notice.
			if (cell == null)
				return;
			// Only UploadStatus values are turned into text; any other value is stored as given.
			// The cell's Tag is left unchanged.
			if (value is UploadStatus)
				value = StatusText((UploadStatus)value);
			cell.Value = value;
		}

		static string StatusText(UploadStatus status)
		{
			// Every status other than Conflict and Failed shows as Uploaded.
			switch (status)
			{
				case UploadStatus.Conflict: return "Conflict";
				case UploadStatus.Failed: return "Failed";
			}
			return "Uploaded";
		}

		#endregion

		#region ISegmentManipulator

		public void AddBlankRows(int count)
		{
			// Each new row gets empty tokenized strings in both text cells and no Status. A count
			// of zero or less adds nothing.
			for (int i = 0; i < count; i++)
			{
				DataGridViewRow row = mPaneView.SpawnNewRow();
				SetCell(row.Cells["Source"], TokenizedString.Empty);
				SetCell(row.Cells["Target"], TokenizedString.Empty);
			}
		}

		/// <summary>Removes the rows at the end whose source and target are both empty; returns how many.</summary>
		public int RemoveBlankRows()
		{
			DataGridView grid = mPaneView.GridView;
			int removed = 0;
			// Only trailing rows are removed, so a blank row followed by a filled one stays. For
			// example, the rows filled, blank, filled, blank, blank lose the last two, and the
			// method returns 2. A cell whose Value is not a string counts as empty.
			while (grid.RowCount > 0 && string.IsNullOrEmpty(grid["Source", grid.RowCount - 1].Value as string) && string.IsNullOrEmpty(grid["Target", grid.RowCount - 1].Value as string))
			{
				grid.Rows.RemoveAt(grid.RowCount - 1);
				removed++;
			}
			return removed;
		}

		#endregion
	}
}
