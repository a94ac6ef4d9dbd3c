using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;

namespace TELTATRO.LingoEditorKit
{
	/// <summary>
	/// The entry selected in a database editor, as the Segment Editor pane edits it: its source,
	/// translation and their languages, written back to the row as undoable changes.
	/// </summary>
	public partial class LingoDatabaseEditorPaneView : ILingoDoubleTranslationView
	{
		/// <summary>The row of the single selected entry, else -1.</summary>
		int SelectedRow
		{
			get { return SourceSegmentTable != null && SourceSegmentTable.SelectedRows.Count == 1 ? SourceSegmentTable.SelectedRows[0].Index : -1; }
		}

		string ILingoDoubleTranslationView.SourceLanguage
		{
			get { return SelectedRow < 0 ? null : SourceLanguage; }
			set { if (SelectedRow >= 0) SourceSegmentTable.RunSetOperation(SelectedRow, "SourceLanguage", value); }
		}

		string ILingoDoubleTranslationView.TargetLanguage
		{
			get { return SelectedRow < 0 ? null : TargetLanguage; }
			set { if (SelectedRow >= 0) TargetSegmentTable.RunSetOperation(SelectedRow, "TargetLanguage", value); }
		}

		ITokenizedString ILingoTranslationView.GetSelectedSourceText()
		{
			return SelectedRow < 0 ? null : SourceSegmentTable.Rows[SelectedRow].Cells["Source"].Tag as ITokenizedString;
		}

		ITokenizedString ILingoTranslationView.GetSelectedTranslatedText()
		{
			return SelectedRow < 0 ? null : TargetSegmentTable.Rows[SelectedRow].Cells["Translation"].Tag as ITokenizedString;
		}

		/// <summary>The row index of the selected entry; null when none (or several) is selected.</summary>
		object ILingoTranslationView.GetSelectedTranslatedSelection()
		{
			return SelectedRow < 0 ? null : (object)SelectedRow;
		}

		void ILingoDoubleTranslationView.SetSelectedSourceText(ITokenizedString text, object selection, bool propagate)
		{
			if (selection is int)
				SourceSegmentTable.RunSetOperation((int)selection, "Source", text);
		}

		void ILingoTranslationView.SetSelectedTranslatedText(ITokenizedString text, object selection, bool propagate)
		{
			if (selection is int)
				TargetSegmentTable.RunSetOperation((int)selection, "Translation", text);
		}
	}
}
