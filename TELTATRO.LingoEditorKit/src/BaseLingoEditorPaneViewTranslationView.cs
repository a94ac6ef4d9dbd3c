using TELTATRO.AppKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;

namespace TELTATRO.LingoEditorKit
{
    /// <summary>
    /// The segment pair selected in a Lingo editor, as the Suggestions pane shows it and writes its
    /// translation back (inserted as the editor's own Insert Translation does).
    /// </summary>
    public abstract partial class BaseLingoEditorPaneView : ILingoTranslationView
    {
        /// <summary>The row of the single selected segment, else -1.</summary>
        int SelectedTranslationRow
        {
            get { return TargetSegmentTable != null && TargetSegmentTable.SelectedRows.Count == 1 ? TargetSegmentTable.SelectedRows[0].Index : -1; }
        }

        public ITokenizedString GetSelectedSourceText()
        {
            return SelectedTranslationRow < 0 ? null : Original;
        }

        public ITokenizedString GetSelectedTranslatedText()
        {
            return SelectedTranslationRow < 0 ? null : NewTranslation;
        }

        /// <summary>The row index of the selected segment; null when none (or several) is selected.</summary>
        public object GetSelectedTranslatedSelection()
        {
            return SelectedTranslationRow < 0 ? null : (object)SelectedTranslationRow;
        }

        /// <summary>Inserts the text as the translation of the segment, when that segment is still the one selected.</summary>
        public void SetSelectedTranslatedText(ITokenizedString text, object selection, bool propagate)
        {
            if (!(selection is int) || (int)selection != SelectedTranslationRow)
                return;
            NewTranslation = text;
            InsertTranslation(propagate);
        }

        /// <summary>To the next (previous) segment not approved yet, as the move buttons go.</summary>
        void ILingoTranslationView.MoveNext()
        {
            MoveNext();
        }

        void ILingoTranslationView.MovePrevious()
        {
            MovePrevious();
        }
    }
}
