using System.Collections.Generic;
using System.Linq;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;

namespace TELTATRO.LingoEditorKit
{
    /// <summary>The rows of a database editor: the entries its last search returned, one pair per row.</summary>
    public abstract partial class LingoDatabaseEditor
    {
        /// <summary>The source and translation of each row of the page, ranked by row.</summary>
        public override IEnumerable<ITranslationSuggestion> Translations
        {
            get
            {
                return SourceSegments.Zip(TargetSegments, (s, t) => new { Row = s.Key.Index, Source = s.Value, Target = t.Value })
                    .Where(p => p.Source != null && p.Target != null)
                    .Select(p => (ITranslationSuggestion)new TranslationSuggestion(p.Source, p.Target, p.Row)).ToList();
            }
        }

        /// <summary>
        /// The edits go to the database, not to a file: the page's entries are written, new ones added, deleted ones removed.
        /// The rows are then read back as stored (new entries take their ids), the row selected before (the last,
        /// when fewer are left) is selected again so that the boxes show the row typing edits, and the undo history starts over.
        /// </summary>
        public override bool SaveTo(IUrl url)
        {
            if (DatabaseWrapper == null || DatabaseDocument == null)
                return false;
            int row = TargetSegmentTable.SelectedRows.Count == 1 ? TargetSegmentTable.SelectedRows[0].Index : -1;
            DatabaseWrapper.Upload(DatabaseDocument);
            SearchAndLoad();
            if (row >= 0 && TargetSegmentTable.RowCount > 0)
                TargetSegmentTable.Rows[System.Math.Min(row, TargetSegmentTable.RowCount - 1)].Selected = true;
            OperationManager.Clear();
            return true;
        }

        /// <summary>One row per entry under RootDataElement of the search result.</summary>
        protected override void LoadNodes()
        {
            base.LoadData();
        }
    }
}
