/*
 * An abstract Windows Forms base for a translation pane that keeps a source-segment grid and a
 * target-segment grid side by side with a read-only source text editor and an editable target
 * editor. Commands reach OnCommand, which dispatches by command type; each handler only sets
 * Enabled while cc.InUpdate is set, and acts otherwise. The Loading counter is state shared by the
 * sort, scroll, wheel and resize handlers, so that a change made to one grid is not echoed back
 * from the other. Text typed in the target box flows through NewTranslation into the editor's
 * InsertTranslation. Uploads go through BatchUploadController, and UpdateCache then refreshes the
 * editor's TranslationCache with exact and fuzzy suggestions. Subclasses supply the two grids,
 * Init and HighlightRowStatus.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.GridViewEditorKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoProjectKit;
using TELTATRO.LingoTermbaseKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;
using TELTATRO.SqlKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlEditorKit;
using TELTATRO.XmlTextApi;
using TELTATRO.XmlTextKit;

namespace TELTATRO.LingoEditorKit
{
    public abstract partial class BaseLingoEditorPaneView : UserControl, ILingoEditorPaneView, IPaneView, IResponder, System.Collections.IComparer, ITokenizedSelectedTextProvider, ISelectedTextProvider, ICurrentWordContext
    {
        /// <summary>
        /// Supplied by the subclass; most handlers below dereference it without a null check, so it
        /// must be set before commands or grid events reach this view.
        /// </summary>
        public abstract LingoGridViewPaneView SourceSegmentTable { get; protected set; }
        public abstract LingoGridViewPaneView TargetSegmentTable { get; protected set; }
        /// <summary>
        /// RowStatusByColor reads the status back from cell colors, so implementations have to
        /// paint with the k...Color fields below for the round trip to work.
        /// </summary>
        public abstract void HighlightRowStatus(int rowIndex, SegmentStatus status);
        public abstract void Init(LingoEditor ed);
        /// <summary>
        /// Handlers are tried in the listed order, and the first matching type wins; each returns
        /// true, so only command types missing from this list fall through to false.
        /// </summary>
        public virtual bool OnCommand(CommandContext cc)
        {
            if (cc.Command is EditInsertTranslationCommand)
                return OnEditInsertTranslationCommand(cc);
            else if (cc.Command is EditMoveUpCommand)
                return OnEditMoveUpCommand(cc);
            else if (cc.Command is EditMoveDownCommand)
                return OnEditMoveDownCommand(cc);
            else if (cc.Command is EditCopySourceCommand)
                return OnEditCopySourceCommand(cc);
            else if (cc.Command is EditRetrieveSuggestionCommand)
                return OnEditRetrieveSuggestionCommand(cc);
            else if (cc.Command is EditRetrieveDictionaryTermCommand)
                return OnEditRetrieveDictionaryTermCommand(cc);
            else if (cc.Command is EditRetrieveTagCommand)
                return OnEditRetrieveTagCommand(cc);
            else if (cc.Command is MenuAvailableTagsCommand)
                return OnMenuAvailableTagsCommand(cc);
            else if (cc.Command is ToolsUploadTermbaseTermCommand)
                return OnToolsUploadTermbaseTermCommand(cc);
            else if (cc.Command is ToolsUploadStringsCommand)
                return OnToolsUploadStringsCommand(cc);
            else if (cc.Command is ToolsUploadAllStringsCommand)
                return OnToolsUploadAllStringsCommand(cc);
            return false;
        }
        /// <summary>
        /// Backing field for Pane.
        /// </summary>
        Pane mPane;
        protected LingoEditor Editor { get; set; }
        /// <summary>
        /// Handlers open undo groups on the editor with StartOperation and commit them with op.Run
        /// once their steps are queued.
        /// </summary>
        protected IOperationOriginator OperationOriginator { get { return this.Editor; } }
        /// <summary>
        /// Null while no editor is attached, which makes SourceLanguage, TargetLanguage and the
        /// Project-based settings fall back to their defaults.
        /// </summary>
        protected LingoProject Project { get { return (this.Editor == null) ? null : this.Editor.Project; } }
        public XmlControlTextEditor SourceSegmentEditor { get; protected set; }
        public XmlControlTextEditor TargetSegmentEditor { get; protected set; }
        /// <summary>
        /// Writes are ignored; the value always comes from the project.
        /// </summary>
        internal virtual string SourceLanguage { get { return (this.Project == null) ? null : this.Project.SourceLanguage; } set {/*Read-only*/ } }
        /// <summary>
        /// Passed to every BatchUploadController built in UploadStrings; subclasses override it to
        /// change how existing memory entries are treated.
        /// </summary>
        protected virtual OverwriteMode UploadSetting { get { return OverwriteMode.Default; } }
        internal virtual string TargetLanguage { get { return (this.Project == null) ? null : this.Project.Language; } set {/*Read-only*/ } }
        /// <summary>
        /// The current source segment is kept in SourceSegmentEditor.Tag, so the getter never
        /// returns null, only the segment or TokenizedString.Empty.
        /// </summary>
        public virtual ITokenizedString Original {
            get
            {
                if (this.SourceSegmentEditor == null)
                    return TokenizedString.Empty;

                ITokenizedString s = this.SourceSegmentEditor.Tag as ITokenizedString;
                if (s == null)
                    return TokenizedString.Empty;

                return s;
            }
            set
            {
                // A null value is handled as the empty segment, so clearing the source still loads
                // a placeholder into the editor.
                ITokenizedString s = value ?? TokenizedString.Empty;
                if (s.ComparisonString.Equals(this.Original.ComparisonString))
                    return; // don't clear out existing tags just because the locked tags are a little different.

                string xliff = s.XliffString;
                // An empty or whitespace-only segment is loaded as a single no-break space rather
                // than as blank XLIFF.
                if (string.IsNullOrEmpty(xliff.Trim()))
                    xliff = "\u00A0";
                // Needs Editor and its CurrentUrl; the segment is loaded under the current URL
                // with the XLIFF extension added.
                this.SourceSegmentEditor.TextControl.LoadSegment(xliff, this.SourceLanguage, this.Editor.CurrentUrl.AddExtension(TELTATRO.XliffKit.XliffFile.Extension));
                // Set after loading so the getter returns the new segment from now on.
                this.SourceSegmentEditor.Tag = s;
                if (this.SourceSegmentEditor.TextControl.BoxView != null)
                    this.SourceSegmentEditor.TextControl.BoxView.BackColor = Color.LightGray;
                // The target box gets the same source XLIFF, keeping its list of source tags in
                // step with the segment just shown.
                if (this.TargetSegmentEditor.TextControl.BoxView != null)
                    this.TargetSegmentEditor.TextControl.BoxView.SetSourceTags(xliff);
            }
        }
        /// <summary>
        /// Passed to TokenizedString.CreateFromXliff in NewTranslation: "x-mif" for files whose
        /// extension is one of the translation-candidate extensions, null for every other file.
        /// </summary>
        protected string Restype {
            get
            {
                if (this.Editor.CurrentUrl.HasExtensionIn(FrameLingoProject.TranslationCandidateExtensions))
                    return "x-mif";

                return null;
            }
        }
        /// <summary>
        /// Re-parses the target editor's XLIFF on each read, so it reflects unsaved typing; it
        /// never returns null.
        /// </summary>
        public virtual ITokenizedString NewTranslation {
            get
            {
                if (this.TargetSegmentEditor == null)
                    return TokenizedString.Empty;

                ITokenizedString s = TokenizedString.CreateFromXliff(this.TargetSegmentEditor.TextControl.GetSegment(), this.Restype);

                if (s == null)
                    return TokenizedString.Empty;

                // Tag is rewritten only when the parsed text differs, so it holds the last text
                // that was read.
                if (!s.Equals(this.TargetSegmentEditor.Tag as ITokenizedString))
                    this.TargetSegmentEditor.Tag = s;

                return s;
            }
            set
            {
                // Loading order matters when switching segments: this setter takes the source tags
                // from Original, so Original has to be set first.
                string xliff = (value == null) ? string.Empty : value.XliffString;
                if (string.IsNullOrEmpty(xliff.Trim()))
                    xliff = "\u00A0";
                // Clears the box's undo history, so undo after a segment switch cannot go back
                // into the previous segment's text.
                if (this.TargetSegmentEditor.TextControl.BoxView != null && this.TargetSegmentEditor.TextControl.BoxView.OperationManager != null)
                    this.TargetSegmentEditor.TextControl.BoxView.OperationManager.Clear();
                this.TargetSegmentEditor.TextControl.LoadSegment(xliff, this.TargetLanguage, this.Editor.CurrentUrl.AddExtension(TELTATRO.XliffKit.XliffFile.Extension));
                this.TargetSegmentEditor.TextControl.BoxView.SetSourceTags(this.Original.XliffString);
                // Runs the content-changed handler once by hand, so the freshly loaded text is
                // passed to Editor.InsertTranslation as well.
                BoxView_ContentChanged(null, null);
                // The box view stays from segment to segment, so the handler is attached once.
                this.TargetSegmentEditor.TextControl.BoxView.ContentChanged -= BoxView_ContentChanged;
                this.TargetSegmentEditor.TextControl.BoxView.ContentChanged += BoxView_ContentChanged;
                // Stores the value as given, possibly null; the getter replaces it with the parsed
                // string on its next read.
                this.TargetSegmentEditor.Tag = value;
            }
        }

        /// <summary>
        /// With no project, only a 100% score counts as acceptable.
        /// </summary>
        protected int AcceptFuzzyThreshold { get { return (this.Project == null) ? 100 : this.Project.AcceptFuzzyThreshold; } }
        /// <summary>
        /// Both segment lists come straight from the editor; UpdateCache scans SourceSegments for
        /// fuzzy candidates.
        /// </summary>
        protected IEnumerable<KeyValuePair<DataGridViewRow, ITokenizedString>> SourceSegments { get { return this.Editor.SourceSegments; } }
        protected IEnumerable<KeyValuePair<DataGridViewRow, ITokenizedString>> TargetSegments { get { return this.Editor.TargetSegments; } }
        /// <summary>
        /// Cells of a row painted with any color not in this set read back as NotStarted, white
        /// included.
        /// </summary>
        protected readonly Color kUntranslatedColor = Color.White;
        /// <summary>
        /// RowStatusByColor compares these with Color.Equals, so the exact ARGB values must match
        /// the ones used when painting.
        /// </summary>
        protected readonly Color kExactMatchColor = Color.FromArgb(255, 255, 88, 88);
        protected readonly Color kFuzzyMatchColor = Color.FromArgb(255, 255, 191, 191);
        protected readonly Color kApprovedColor = Color.FromArgb(255, 211, 211, 211);
        
        public BaseLingoEditorPaneView() : base() { }

		/// <summary>
		/// Each edit in the target box pushes the text to the editor without propagation, so the
		/// grid follows the typing.
		/// </summary>
		protected void BoxView_ContentChanged(object sender, EventArgs e)
		{
            this.Editor.InsertTranslation(false);
		}

        /// <summary>
        /// Each child is disposed once and then nulled, so a second Dispose call skips it; the
        /// abstract table setters therefore have to accept null.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (SourceSegmentEditor != null)
                {
                    SourceSegmentEditor.Dispose();
                    SourceSegmentEditor = null;
                }
                if (TargetSegmentEditor != null)
                {
                    TargetSegmentEditor.Dispose();
                    TargetSegmentEditor = null;
                }
                if (SourceSegmentTable != null)
                {
                    SourceSegmentTable.Dispose();
                    SourceSegmentTable = null;
                }
                if (TargetSegmentTable != null)
                {
                    TargetSegmentTable.Dispose();
                    TargetSegmentTable = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The target box is an editable single segment showing inner tags and markers, with
        /// IntelliSense off.
        /// </summary>
        protected virtual void InitTargetBox(BoxViewHostControl boxViewHostControl)
        {
            boxViewHostControl.InitAsTextEditSegmentOnly();
            boxViewHostControl.LayoutSettings.ShowTags = true;
            boxViewHostControl.LayoutSettings.ShowInnerTagsOnly = true;
            boxViewHostControl.LayoutSettings.ShowMarkers = true;
            boxViewHostControl.ViewSettings.ShowBlocks = false;
            boxViewHostControl.ViewSettings.ReadOnly = false;
            boxViewHostControl.ViewSettings.EnableIntelliSense = false;
        }
        /// <summary>
        /// The source box is read-only but selectable, which lets GetMultipleSelectedText pick up
        /// source terms for the termbase dialog.
        /// </summary>
        protected virtual void InitSourceBox(BoxViewHostControl boxViewHostControl)
        {
            boxViewHostControl.InitAsReadOnly();
            boxViewHostControl.LayoutSettings.ShowTags = true;
            boxViewHostControl.LayoutSettings.ShowInnerTagsOnly = true;
            boxViewHostControl.LayoutSettings.ShowMarkers = true;
            boxViewHostControl.ViewSettings.ShowBlocks = false;
            boxViewHostControl.ViewSettings.Selectable = true;
            boxViewHostControl.ViewSettings.EnableIntelliSense = false;
        }

        /// <summary>
        /// Hook for subclasses; it does nothing here.
        /// </summary>
        protected virtual void BuildContextMenu(ContextMenuStrip ms) { }

        /// <summary>
        /// Called after each upload in UploadStrings so the subclass can redisplay suggestions from
        /// the refreshed cache.
        /// </summary>
        public virtual void LoadSuggestions() { }

        /// <summary>
        /// Example: a Translation cell painted kFuzzyMatchColor returns FuzzyMatch, and a cell with
        /// an unset, empty back color returns NotStarted.
        /// </summary>
        public SegmentStatus RowStatusByColor(DataGridViewRow row)
        {
            // Status is read back from the back color of the cell HighlightRowStatus paints
            // (Translation in the target grid, else the last cell, Source). The status colors must
            // therefore stay distinct from each other. Any other color, including white, reads as
            // NotStarted.
            Color c = (row.DataGridView.Columns.Contains("Translation") ? row.Cells["Translation"] : row.Cells[row.Cells.Count - 1]).Style.BackColor;
            if (c.Equals(this.kExactMatchColor))
                return SegmentStatus.ExactTranslation;
            else if (c.Equals(this.kFuzzyMatchColor))
                return SegmentStatus.FuzzyMatch;
            else if (c.Equals(this.kApprovedColor))
                return SegmentStatus.Approved;
            else
                return SegmentStatus.NotStarted;
        }

        /// <summary>
        /// The pane hosting this view; PerformClose clears its View before closing it.
        /// </summary>
        public Pane Pane { get { return mPane; } set { mPane = value; } }

        /// <summary>
        /// With no pane there is nothing to close, and the call reports success.
        /// </summary>
        public bool PerformClose()
        {
            if (this.Pane != null)
            {
                this.Pane.View = null;
                return this.Pane.PerformClose();
            }
            return true;
        }

        /// <summary>
        /// Puts focus in the source editor; Table_CellContentDoubleClick sends it to the target
        /// instead.
        /// </summary>
        public void SelectPrimary()
        {
            this.SourceSegmentEditor.SelectPrimary();
        }

        public void UpdateUI() { }

        /// <summary>
        /// The responder chain runs from the target editor, through this view, to the editor.
        /// </summary>
        public IResponder GetNextResponder()
        {
            return this.Editor;
        }

        public IResponder GetFirstResponder()
        {
            return this.TargetSegmentEditor;
        }

        /// <summary>
        /// Reads and writes go through NewTranslation; setting an equal value returns early, so the
        /// undo history and the Modified count stay as they were.
        /// </summary>
        public ITokenizedString SelectedTokenizedString {
            get { return this.NewTranslation; }
            set
            {
                if (this.NewTranslation == null && value == null)
                    return;
                if (this.NewTranslation != null && this.NewTranslation.Equals(value))
                    return;
                this.NewTranslation = value;
                // Only a non-null value marks the target as modified; loading null blanks the box
                // without counting as an edit.
                if (value != null)
                    this.TargetSegmentEditor.Modified++;
            }
        }

        /// <summary>
        /// Unlike SelectedTokenizedString, loading the whole segment this way leaves the Modified
        /// count unchanged.
        /// </summary>
        public void SetWholeSegment(ITokenizedString whole)
        {
            this.NewTranslation = whole;
        }

        /// <summary>
        /// Plain display text of the current target, without tag markup.
        /// </summary>
        public string WholeSegmentText { get { return this.NewTranslation.DisplayString; } }

        public bool ReadOnly { get { return false; } }

        /// <summary>
        /// Works on the word at the caret in the target box; reads give null and writes are ignored
        /// while the box view is missing.
        /// </summary>
        public string CurrentWord {
            get
            {
                if (this.TargetSegmentEditor.TextControl.BoxView == null)
                    return null;
                return this.TargetSegmentEditor.TextControl.BoxView.CurrentWord;
            }
            set
            {
                if (this.TargetSegmentEditor.TextControl.BoxView != null)
                    this.TargetSegmentEditor.TextControl.BoxView.CurrentWord = value;
            }
        }

        /// <summary>
        /// Words are always looked up in the target language.
        /// </summary>
        public string CurrentLanguage { get { return this.TargetLanguage; } }

        /// <summary>
        /// The button handlers turn clicks into commands routed from this view, so they pass
        /// through OnCommand and the responder chain like menu commands.
        /// </summary>
        protected void mAcceptAndMoveDown_Click(object sender, System.EventArgs e)
        {
            CommandRouter.TryInvoke(this, sender, new EditInsertTranslationMoveDownCommand());
        }
        protected void mDownButton_Click(object sender, System.EventArgs e)
        {
            CommandRouter.TryInvoke(this, sender, new EditMoveDownCommand());
        }
        protected void mUpButton_Click(object sender, System.EventArgs e)
        {
            CommandRouter.TryInvoke(this, sender, new EditMoveUpCommand());
        }

        // We can store a sort order on the row which is just an integer which is in the same order
        // as the original data.  This way we can re-sort back at any time.
        protected int Loading { get; set; }

        /// <summary>
        /// Runs after the user sorts the source grid: it reads each row's SortOrder in display
        /// order and swaps target rows until the target shows the same order.
        /// </summary>
        internal void SourceSegments_Sorted(object sender, EventArgs e)
        {
            // A nonzero Loading means this view is already rearranging or scrolling the grids, so
            // the event is ignored to stop the two grids from sorting each other back and forth.
            if (this.Loading > 0)
                return;

            int swaps = 0;
            try
            {
                this.Loading++;

                // A row whose SortOrder is missing or not a number reads as 0.
                List<int> newSortOrders = this.SourceSegmentTable.Rows.Cast<DataGridViewRow>().OrderBy(r => r.Index).Select(r => r.Cells["SortOrder"].Value.GetIntValue(0)).ToList();
                swaps = SortOtherTable(this.TargetSegmentTable, newSortOrders);
            }
            finally
            {
                this.Loading--;
            }
            // Row heights and the selection are redone only when at least one swap happened;
            // ResizeRows runs after Loading has dropped back, otherwise its own guard would skip
            // it.
            if (swaps > 0)
            {
                ResizeRows();
                this.Editor.SelectSameRowsInOtherGrid(this.SourceSegmentTable, this.TargetSegmentTable);
            }
        }
        /// <summary>
        /// Mirror image of SourceSegments_Sorted, with the target grid as the one the user sorted.
        /// </summary>
        internal void TargetSegments_Sorted(object sender, EventArgs e)
        {
            if (this.Loading > 0)
                return;

            int swaps = 0;
            try
            {
                this.Loading++;

                List<int> newSortOrders = this.TargetSegmentTable.Rows.Cast<DataGridViewRow>().OrderBy(r => r.Index).Select(r => r.Cells["SortOrder"].Value.GetIntValue(0)).ToList();
                swaps = SortOtherTable(this.SourceSegmentTable, newSortOrders);
            }
            finally
            {
                this.Loading--;
            }
            if (swaps > 0)
            {
                ResizeRows();
                // Get the rows selected in the other table.
                this.Editor.SelectSameRowsInOtherGrid(this.TargetSegmentTable, this.SourceSegmentTable);
            }
        }

        /// <summary>
        /// A resize can rewrap text, so both grids are re-equalized.
        /// </summary>
        protected void SourceSegmentTable_Resize(object sender, EventArgs e)
        {
            ResizeRows();
        }
        /// <summary>
        /// Keeps the target grid's top row on the same index as the source grid's top row;
        /// horizontal scrolling stays independent.
        /// </summary>
        internal void SourceSegmentTable_Scroll(object sender, ScrollEventArgs e)
        {
            if (this.Loading > 0)
                return;

            if (e.ScrollOrientation != ScrollOrientation.VerticalScroll)
                return;

            try
            {
                this.Loading++;
                // Loading is raised while setting this so that any Scroll the target raises in
                // response is ignored by TargetSegmentTable_Scroll.
                this.TargetSegmentTable.FirstDisplayedScrollingRowIndex = e.NewValue;
            }
            finally
            {
                this.Loading--;
            }
        }
        /// <summary>
        /// Sets the other grid's AutoScrollOffset to its vertical offset minus the wheel delta, for
        /// example 240 − 120 = 120 for one notch up on a grid at offset 240.
        /// </summary>
        protected void SourceSegmentTable_MouseWheel(object sender, MouseEventArgs e)
        {
            if (this.Loading > 0)
                return;

            try
            {
                this.Loading++;
                this.TargetSegmentTable.AutoScrollOffset = new Point(0, this.TargetSegmentTable.VerticalScrollingOffset - e.Delta);
            }
            finally
            {
                this.Loading--;
            }
        }
        protected void TargetSegmentTable_MouseWheel(object sender, MouseEventArgs e)
        {
            if (this.Loading > 0)
                return;

            try
            {
                this.Loading++;
                this.SourceSegmentTable.AutoScrollOffset = new Point(0, this.SourceSegmentTable.VerticalScrollingOffset - e.Delta);
            }
            finally
            {
                this.Loading--;
            }
        }
        /// <summary>
        /// Mirror of SourceSegmentTable_Scroll, driving the source grid from the target.
        /// </summary>
        protected void TargetSegmentTable_Scroll(object sender, ScrollEventArgs e)
        {
            if (this.Loading > 0)
                return;

            if (e.ScrollOrientation != ScrollOrientation.VerticalScroll)
                return;

            try
            {
                this.Loading++;
                this.SourceSegmentTable.FirstDisplayedScrollingRowIndex = e.NewValue;
            }
            finally
            {
                this.Loading--;
            }
        }

        /// <summary>
        /// Double-clicking a cell's content in either grid sends focus to the target editor for
        /// typing.
        /// </summary>
        protected void Table_CellContentDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            this.TargetSegmentEditor.SelectPrimary();
        }

        /// <summary>
        /// While the editor has UI updates disabled, this returns before the base handler, so
        /// neither VisibleChanged processing nor the row resize runs.
        /// </summary>
        protected override void OnVisibleChanged(System.EventArgs e)
        {
            if (this.Editor.DisableUIUpdates > 0)
                return;
            base.OnVisibleChanged(e);
            ResizeRows();
        }
       
        /// <summary>
        /// Auto-sizes rows in both grids, then gives each pair of rows at the same index the taller
        /// height, for example source 22 and target 40 give both rows 40 pixels.
        /// </summary>
        protected void ResizeRows()
        {
            // Also used as a lock: while Loading is raised by sorting or scrolling, resizing is
            // skipped, and its own increment keeps the grid events it triggers from re-entering.
            if (this.Loading > 0)
                return;
            try
            {
                this.Loading++;
                this.SuspendLayout();
                this.SourceSegmentTable.SuspendLayout();
                this.TargetSegmentTable.SuspendLayout();
                this.SourceSegmentTable.AutoResizeRows(DataGridViewAutoSizeRowsMode.AllCells);
                this.TargetSegmentTable.AutoResizeRows(DataGridViewAutoSizeRowsMode.AllCells);
                // Only indexes present in both grids are paired; rows past the shorter grid's
                // count keep their own auto-sized height.
                var resizedRowIndexes =
                    this.SourceSegmentTable.Rows.Cast<DataGridViewRow>().Select(r => new { row = r, i = r.Index }).Where(a => a.i >= 0 && a.i < this.TargetSegmentTable.RowCount)
                                          .Select(a => new { a, h = this.SourceSegmentTable.Rows[a.i].Height })
                                          .Select(a => new { a, ht = this.TargetSegmentTable.Rows[a.a.i].Height })
                                          .Select(a => new { a, maxHeight = Math.Max(a.a.h, a.ht) })
                                          .Select(a => new { RowIndex = a.a.a.a.i, MaxHeight = a.maxHeight });
                foreach (var rh in resizedRowIndexes)
                {
                    this.TargetSegmentTable.Rows[rh.RowIndex].Height = rh.MaxHeight;
                    this.SourceSegmentTable.Rows[rh.RowIndex].Height = rh.MaxHeight;
                }
                // Repainted before layout resumes so both grids show the new heights together.
                this.SourceSegmentTable.Refresh();
                this.TargetSegmentTable.Refresh();
            }
            finally
            {
                // Layout resumes in the reverse order of suspension, and Loading is lowered in
                // finally even if resizing throws.
                this.TargetSegmentTable.ResumeLayout();
                this.SourceSegmentTable.ResumeLayout();
                this.ResumeLayout();
                this.Loading--;
            }
        }

        /// <summary>
        /// Walks the desired order position by position; when the row at position i holds a
        /// different SortOrder, it finds where that SortOrder's row is shown and swaps the contents
        /// of the two rows, returning the number of swaps.
        /// </summary>
        protected int SortOtherTable(GridViewPaneView table, IEnumerable<int> newSortOrders)
        {
            // A table whose operations are already disabled is left untouched, and 0 is returned
            // so the caller skips resizing and reselection.
            if (table.DisableOperations > 0)
                return 0;
            int count = 0;
            
            try
            {
                table.DisableOperations++;
                int i = -1;
                foreach (int x in newSortOrders)
                {
                    i++;
                    // A missing SortOrder reads as −1, which never equals a real order value, so
                    // such a row is always swapped.
                    int oldSo = table["SortOrder", i].Value.GetIntValue(-1);
                    if (oldSo != x)
                    {
                        // Example: with Offset 0, SortOrder 3 maps to source index 2, which
                        // SourceIndex2DisplayIndex turns into the row position currently showing
                        // it.
                        int correctIndex = table.SourceIndex2DisplayIndex(x - 1 - this.Editor.Offset); // These sort orders will always be zero based, not 1 based.
                        SwapRows(table.Rows[correctIndex], table.Rows[i]);
                        count++;
                    }
                }
            }
            finally
            {
                table.DisableOperations--;
            }
            return count;
        }

        /// <summary>
        /// This swaps two rows in the grid visually.
        /// </summary>
        private void SwapRows(DataGridViewRow source, DataGridViewRow destination)
        {
            // Cells are matched by column name, so both rows must come from grids with the same
            // columns; moving each cell's back color along with its value keeps the status color
            // with its segment for RowStatusByColor.
            object tag = source.Tag;
            Color b = source.DefaultCellStyle.BackColor;
            var sourceCells = source.Cells.Cast<DataGridViewCell>().Select(c => new { ColumnName = c.OwningColumn.Name, Value = c.Value, Tag = c.Tag, BackgroundColor = c.Style.BackColor }).ToList();
            var destCells = destination.Cells.Cast<DataGridViewCell>().Select(c => new { ColumnName = c.OwningColumn.Name, Value = c.Value, Tag = c.Tag, BackgroundColor = c.Style.BackColor }).ToList();
            source.Tag = destination.Tag;
            destination.Tag = tag;
            foreach (var cell in sourceCells)
            {
                destination.Cells[cell.ColumnName].Value = cell.Value;
                destination.Cells[cell.ColumnName].Tag = cell.Tag;
                destination.Cells[cell.ColumnName].Style.BackColor = cell.BackgroundColor;
            }
            foreach (var cell in destCells)
            {
                source.Cells[cell.ColumnName].Value = cell.Value;
                source.Cells[cell.ColumnName].Tag = cell.Tag;
                source.Cells[cell.ColumnName].Style.BackColor = cell.BackgroundColor;
            }
        }

        /// <summary>
        /// Comparer for grid sorting; both arguments are expected to be grid rows.
        /// </summary>
        public int Compare(object a, object b)
        {
            return Compare(a as DataGridViewRow, b as DataGridViewRow);
        }

        /// <summary>
        /// Orders two rows by where rows with the same SortOrder sit in the other grid: rows of the
        /// source grid are looked up in the target, any other rows in the source.
        /// </summary>
        private int Compare(DataGridViewRow a, DataGridViewRow b)
        {
            int aso = a.Cells["SortOrder"].Value.GetIntValue(0);
            int bso = b.Cells["SortOrder"].Value.GetIntValue(0);
            LingoGridViewPaneView table = this.SourceSegmentTable;
            if (a.DataGridView == this.SourceSegmentTable)
                table = this.TargetSegmentTable;
            // No match gives index 0. Example: a's SortOrder at other-grid index 2 and b's at
            // index 0 makes the result 1, so a sorts after b.
            int aidx = table.Rows.Cast<DataGridViewRow>().Where(r => (int)r.Cells["SortOrder"].Value == aso).Select(r => r.Index).FirstOrDefault();
            int bidx = table.Rows.Cast<DataGridViewRow>().Where(r => (int)r.Cells["SortOrder"].Value == bso).Select(r => r.Index).FirstOrDefault();
            if (aidx < bidx)
                return -1;
            else if (aidx > bidx)
                return 1;
            else
                return 0;
        }

        protected IEnumerable<ITranslationSuggestion> SelectedTranslations
        {
            get
            {
                // Source and translation are taken from the editor's properties for each selected
                // row. Pairs are skipped when either side is null or empty, or when the
                // translation's text is its source's (whatever its tags' attributes hold). Rank is set to the row index so UpdateCache can
                // join results back to rows.
                return SourceSegmentTable.SelectedRows.Cast<DataGridViewRow>()
                    .Select(row => new { row = row, ss = (ITokenizedString)this.Editor.TryGetProperty(new PropertyPath("row", row.Index, "attribute", "Source"), SegmentStatus.NotStarted) })
                    .Select(a => new { a = a, ts = (ITokenizedString)this.Editor.TryGetProperty(new PropertyPath("row", a.row.Index, "attribute", "Translation"), SegmentStatus.NotStarted) })
                    .Where(a => TranslationSuggestion.IsTranslation(a.a.ss, a.ts))
                    .Select(a => new TranslationSuggestion(a.a.ss, a.ts, a.a.row.Index));
            }
        }

        /// <summary>
        /// Enabled only with a project, at least one selected source row and a translation memory
        /// provider; the selection is copied into a list before the upload starts.
        /// </summary>
        protected virtual bool OnToolsUploadStringsCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = this.Project != null && this.SourceSegmentTable.SelectedRows.Count > 0;
                if (cc.Enabled && this.Editor.AssureTranslationMemoryProvider() == null)
                    cc.Enabled = false;
                return true;
            }
            List<ITranslationSuggestion> translations = SelectedTranslations.ToList();
            UploadStrings(translations, true);
            return true;
        }

        /// <summary>
        /// Enabled with a project and a translation memory provider; it uploads every pair the
        /// editor holds and shows the summary dialog afterwards.
        /// </summary>
        protected virtual bool OnToolsUploadAllStringsCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = (this.Project != null);
                if (cc.Enabled && this.Editor.AssureTranslationMemoryProvider() == null)
                    cc.Enabled = false;
                return true;
            }
            List<ITranslationSuggestion> translations = this.Editor.Translations.ToList();
            // The rows Upload Selected would take, of the whole file.
            translations.RemoveAll(t => !TranslationSuggestion.IsTranslation(t.SourceSegment, t.TargetSegment));
            UploadStrings(translations, true);
            return true;
        }

        /// <summary>
        /// Claims the command in both update and execute without acting on it and leaves Enabled
        /// untouched; subclasses override it.
        /// </summary>
        protected virtual bool OnEditRetrieveSuggestionCommand(CommandContext cc)
        {
            return true;
        }
        /// <summary>
        /// The dictionary pane is looked up by the name "Dictionary"; the command is available only
        /// when that pane's table has entries.
        /// </summary>
        protected virtual bool OnEditRetrieveDictionaryTermCommand(CommandContext cc)
        {
            DictionaryPaneView dic = this.Editor.RootEditor.FindPaneView("Dictionary") as DictionaryPaneView;
            if (cc.InUpdate)
            {
                cc.Enabled = (dic != null) && (dic.Table != null) && (dic.Table.RowCount > 0);
                return true;
            }
            // The argument is an index into the dictionary pane's entries, and the chosen entry
            // replaces the current word in the target.
            // The Edit menu gives none: the pane's selected entry.
            int i = cc.Argument is int ? (int)cc.Argument : (dic.Table.CurrentCell == null ? 0 : dic.Table.CurrentCell.RowIndex);
            this.TargetSegmentEditor.TextControl.BoxView.CurrentWord = dic[i];
            return true;
        }

        /// <summary>
        /// Enabled only with exactly one selected source row; it runs as one "Revert" operation.
        /// </summary>
        protected virtual bool OnEditCopySourceCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = this.SourceSegmentTable.SelectedRows.Count == 1;
                return true;
            }
            Operation op = this.OperationOriginator.StartOperation("Revert");
            // Copies the source into the target and marks the first selected target row
            // NotStarted, both queued in the same operation so a single undo reverses both.
            this.NewTranslation = this.Original;
            this.TargetSegmentTable.RunSetOperation(this.TargetSegmentTable.SelectedRows[0].Index, "SegmentStatus", SegmentStatus.NotStarted);
            op.Run();
            return true;
        }

        /// <summary>
        /// Enabled only when the source has tags and the target box has a primary block box with a
        /// source element to wrap around.
        /// </summary>
        protected virtual bool OnEditRetrieveTagCommand(CommandContext cc)
        {
            TokenizedString source = this.Original as TokenizedString;
            if (cc.InUpdate)
            {
                cc.Enabled = (source != null) && !source.IsEmpty && (source.Tags.Count > 0) && this.TargetSegmentEditor != null && this.TargetSegmentEditor.TextControl != null && this.TargetSegmentEditor.TextControl.BoxView != null && this.TargetSegmentEditor.TextControl.BoxView.BoxSelection != null && this.TargetSegmentEditor.TextControl.BoxView.BoxSelection.PrimaryBlockBox != null && this.TargetSegmentEditor.TextControl.BoxView.BoxSelection.PrimaryBlockBox.SourceElement != null;
                return true;
            }
            int tagId = (int)(cc.Argument ?? 1);
            // The argument names the tag to copy (0 for the line feed, ID 10); -1, or no argument,
            // copies all of them.
            IEnumerable<ITagToken> tags = (cc.Argument == null || tagId < 0) ? source.Tags : source.Tags.Where(t => ((ISubTagToken)t).ID == (tagId == 0 ? 10 : tagId));
            // The open and close markup come from the chosen tags, and the current target
            // selection is wrapped in them as one "Transfer Tag" operation.
            KeyValuePair<string, string> tagWrappers = GenerateTagWrappers(tags);
            string open = tagWrappers.Key;
            string close = tagWrappers.Value;
            // When none of the chosen tags yields any XLIFF, nothing is wrapped.
            if (open.Length > 0 || close.Length > 0)
            {
                this.TargetSegmentEditor.TextControl.BoxView.RunWrapSelectedTextOperation(open, close, "Transfer Tag");
            }
            return true;
        }

        /// <summary>
        /// Open and empty tags are appended in order, while close tags are put in front of the ones
        /// already collected, so closes come out in reverse; for example opens 1 and 2 with closes
        /// 1 and 2 give the opens as 1, 2 and the closes as 2, 1.
        /// </summary>
        private KeyValuePair<string, string> GenerateTagWrappers(IEnumerable<ITagToken> tags)
        {
            StringBuilder open = new StringBuilder();
            StringBuilder close = new StringBuilder();
            foreach (ITagToken tok in tags)
            {
                string asXliff = ((ISubTagToken)tok).Xliff;
                // Tag types other than the four listed add nothing.
                switch (tok.Type)
                {
                    case TagType.Open:
                    case TagType.Empty:
                    case TagType.Empty2:
                        open.Append(asXliff);
                        break;
                    case TagType.Close:
                        close.Insert(0, asXliff);
                        break;
                }
            }
            return new KeyValuePair<string, string>(open.ToString(), close.ToString());
        }

        /// <summary>
        /// Always enabled; a tag problem aborts the command after the message has been shown, and
        /// otherwise the text is inserted without propagation.
        /// </summary>
        protected virtual bool OnEditInsertTranslationCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                return true;
            }
            if (ReportTagProblem())
            {
                cc.Aborted = true;
                return true;
            }
            else
                InsertTranslation(false);
            return true;
        }

        /// <summary>
        /// During the update pass, it rebuilds the tag drop-down: old EditRetrieveTag items are
        /// removed, and new ones go at the first old item's position, or at the top when there was
        /// none.
        /// </summary>
        protected virtual bool OnMenuAvailableTagsCommand(CommandContext cc)
        {
            TokenizedString source = this.Original as TokenizedString;
            if (cc.InUpdate)
            {
                cc.Enabled = source.Tags.Count > 0;
                if (cc.Sender is ToolStripDropDownButton)
                {
                    ToolStripDropDownButton tsddb = cc.Sender as ToolStripDropDownButton;
                    if (cc.Enabled)
                    {
                        Type t = typeof(EditRetrieveTagCommand);
                        int idx = Command.IndexOfCommand(t, tsddb.DropDownItems);
                        if (idx >= 0)
                            Command.RemoveCommand(t, tsddb.DropDownItems);
                        else
                            idx = 0;
                        // Adds one "Copy tag" item for each distinct tag ID and then an "Add All
                        // Tags" item with argument −1, which OnEditRetrieveTagCommand takes to
                        // mean every tag.
                        foreach (ITagToken ttok in UniqueById(source.Tags))
                        {
                            TagToken tok = (TagToken)ttok;
                            int argId = (tok.ID == 10) ? 0 : tok.ID; // 10 is the id of line-feed ('\n')
                            string label = string.Format("Copy tag {0}",tok.ID);
                            Command c = new EditRetrieveTagCommand();
                            c.InsertAt(idx++, this, tsddb.DropDownItems, argId, label);
                        }
                        Command c2 = new EditRetrieveTagCommand();
                        c2.InsertAt(idx++, this, tsddb.DropDownItems, -1, "Add All Tags");
                    }
                }
                return true;
            }
            // Outside the update pass the menu command does nothing itself; its items invoke
            // EditRetrieveTagCommand.
            return true;
        }

        /// <summary>
        /// Sorts a copy of the tags and drops a tag whose ID equals the one just yielded, so only
        /// duplicates that the sort leaves next to each other are removed; null input yields
        /// nothing.
        /// </summary>
        private IEnumerable<ITagToken> UniqueById(IEnumerable<ITagToken> tags)
        {
            if (tags != null)
            {
                List<ITagToken> list = new List<ITagToken>(tags);
                list.Sort();
                int lastId = -1;
                foreach (ITagToken tag in list)
                {
                    if (((ISubTagToken)tag).ID == lastId) continue;
                    lastId = ((ISubTagToken)tag).ID;
                    yield return tag;
                }
            }
        }

        /// <summary>
        /// After moving, Highlight selects the target text and focuses the target box.
        /// </summary>
        protected virtual bool OnEditMoveDownCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = (this.SourceSegmentTable.RowCount > 0);
                return true;
            }
            MoveDown();
            Highlight();
            return true;
        }

        protected virtual bool OnEditMoveUpCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = (this.SourceSegmentTable.RowCount > 0);
                return true;
            }
            MoveUp();
            Highlight();
            return true;
        }

        /// <summary>
        /// Selects the row after the first selected one, wrapping from the last row to row 0; with
        /// nothing selected it starts at row 0, and for 10 rows with row 9 selected it goes to row
        /// 0.
        /// </summary>
        protected virtual void MoveDown()
        {
            int i = -1;
            if (this.SourceSegmentTable.SelectedRows.Count > 0)
            {
                i = this.SourceSegmentTable.SelectedRows[0].Index;
            }
            int id = i + 1;
            if (id >= this.SourceSegmentTable.RowCount)
                id = 0;

            this.SourceSegmentTable.ClearSelection();
            this.SourceSegmentTable.Rows[id].Selected = true;
            // Both grids move their current cell to the same row index to keep the grids aligned;
            // a current cell must already exist in each grid.
            this.SourceSegmentTable.CurrentCell = this.SourceSegmentTable.Rows[id].Cells[this.SourceSegmentTable.CurrentCell.ColumnIndex];
            this.TargetSegmentTable.CurrentCell = this.TargetSegmentTable.Rows[id].Cells[this.TargetSegmentTable.CurrentCell.ColumnIndex];
        }

        /// <summary>
        /// Selects the previous row and wraps from row 0 to the last row. With nothing selected,
        /// the last row is chosen.
        /// </summary>
        protected virtual void MoveUp()
        {
            int j = this.SourceSegmentTable.SelectedRows.Count;
            // With nothing selected, j is 0 and id becomes −1, which the next check turns into the
            // last row.
            j = (j == 0) ? 0 : this.SourceSegmentTable.SelectedRows[0].Index;
            int id = j - 1;
            if (id == -1)
                id = this.SourceSegmentTable.RowCount - 1;

            this.SourceSegmentTable.ClearSelection();
            this.SourceSegmentTable.Rows[id].Selected = true;
            this.SourceSegmentTable.CurrentCell = this.SourceSegmentTable.Rows[id].Cells[this.SourceSegmentTable.CurrentCell.ColumnIndex];
            this.TargetSegmentTable.CurrentCell = this.TargetSegmentTable.Rows[id].Cells[this.TargetSegmentTable.CurrentCell.ColumnIndex];
        }

        /// <summary>
        /// Jumps to the first row after the selection whose color does not read as Approved; when
        /// there is none, FirstOrDefault gives 0, so it wraps to row 0 whatever that row's status.
        /// </summary>
        protected virtual void MoveNext()
        {
            int idx = -1;
            if (this.SourceSegmentTable.SelectedRows.Count > 0)
            {
                idx = this.SourceSegmentTable.SelectedRows[0].Index;
            }
            int j = this.SourceSegmentTable.Rows.Cast<DataGridViewRow>()
                                     .Select(row => new { row = row, i = row.Index })
                .Where(a => a.i > idx && !(SegmentStatus.Approved == this.RowStatusByColor(a.row)))
                .Select(a => a.i).FirstOrDefault();

            int currentColumnSource;
            int currentColumnTarget;
            currentColumnSource = this.SourceSegmentTable.CurrentCellAddress.X;
            currentColumnTarget = this.TargetSegmentTable.CurrentCellAddress.X;

            this.SourceSegmentTable.ClearSelection();
            this.SourceSegmentTable.Rows[j].Selected = true;

            // A grid with no current cell reports column −1, which is clamped to the first column.
            if (currentColumnSource < 0)
                currentColumnSource = 0;
            if (currentColumnTarget < 0)
                currentColumnTarget = 0;
            this.SourceSegmentTable.CurrentCell = this.SourceSegmentTable.Rows[j].Cells[currentColumnSource];
            this.TargetSegmentTable.CurrentCell = this.TargetSegmentTable.Rows[j].Cells[currentColumnTarget];
        }

        protected virtual void MovePrevious()
        {
            int idx = this.SourceSegmentTable.SelectedRows.Count;
            idx = (idx == 0) ? 0 : this.SourceSegmentTable.SelectedRows[0].Index;
            // Last non-Approved row before the current one (no selection counts as row 0). When
            // there is none, this is 0.
            int j = this.SourceSegmentTable.Rows.Cast<DataGridViewRow>()
                                     .Select(row => new { row = row, i = row.Index })
                                     .Where(a => a.i < idx && !(SegmentStatus.Approved == this.RowStatusByColor(a.row)))
                                     .Select(a => a.i).LastOrDefault();
            // Example: at row 0 with nothing before it, j is 0 and the move wraps to the last row;
            // at row 5 with rows 0–4 all Approved, j is also 0 but idx is not, so row 0 is
            // selected.
            if (idx == j && j == 0)
                j = this.SourceSegmentTable.RowCount - 1;

            this.SourceSegmentTable.ClearSelection();
            this.SourceSegmentTable.Rows[j].Selected = true;
            this.SourceSegmentTable.CurrentCell = this.SourceSegmentTable.Rows[j].Cells[this.SourceSegmentTable.CurrentCell.ColumnIndex];
            this.TargetSegmentTable.CurrentCell = this.TargetSegmentTable.Rows[j].Cells[this.TargetSegmentTable.CurrentCell.ColumnIndex];
        }

        /// <summary>
        /// Returns true when the translation cannot be inserted: mismatched tags are reported as an
        /// error, and matching tags in the wrong order as a warning, though the order is only
        /// checked when the original itself is well formed.
        /// </summary>
        protected virtual bool ReportTagProblem()
        {
            if (this.Original.MatchesTagsWith(this.NewTranslation))
            {
                if (!this.NewTranslation.IsWellFormed && this.Original.IsWellFormed)
                {
                    this.Editor.UA.ReportWarning("The tags in the translation are out of order.");
                    return true;
                }
                else
                    return false;
            }
            else
            {
                this.Editor.UA.ReportException("The tags in the translation and in the original do not match.");
                return true;
            }
        }

        /// <summary>
        /// Enabled when a termbase controller with at least one termbase is available; the dialog
        /// is prefilled with the current selections and segments from both boxes.
        /// </summary>
        protected bool OnToolsUploadTermbaseTermCommand(CommandContext cc)
        {
            ITermbaseAdminController tbm = this.Editor.TermbaseAdminController;
            if (cc.InUpdate)
            {
                cc.Enabled = (tbm != null && tbm.Count > 0);
                return true;
            }
            StringList sourceTerms;
            GenericSelection sourceSelection = null;
            // Without a source box view, the dialog starts with no source terms and no selection.
            if (this.SourceSegmentEditor == null || this.SourceSegmentEditor.TextControl == null || this.SourceSegmentEditor.TextControl.BoxView == null)
            {
                sourceTerms = new StringList();
                sourceSelection = null;
            }
            else
            {
                sourceTerms = this.SourceSegmentEditor.TextControl.BoxView.GetMultipleSelectedText();
                sourceSelection = this.SourceSegmentEditor.TextControl.BoxView.GenericSelection;
            }
            StringList targetTerms;
            GenericSelection targetSelection = null;
            if (this.TargetSegmentEditor == null || this.TargetSegmentEditor.TextControl == null || this.TargetSegmentEditor.TextControl.BoxView == null)
            {
                targetTerms = new StringList();
                targetSelection = null;
            }
            else
            {
                targetTerms = this.TargetSegmentEditor.TextControl.BoxView.GetMultipleSelectedText();
                targetSelection = this.TargetSegmentEditor.TextControl.BoxView.GenericSelection;
            }
            using (AddMultipleTermsDialog dialog = new AddMultipleTermsDialog())
            {
                dialog.TermbaseAdminController = tbm;
                // An empty segment is replaced by a new TokenizedString in the pane's language,
                // used as the dialog's context.
                dialog.SourceContext = (this.Original.Length > 0) ? this.Original : new TokenizedString(this.SourceLanguage);
                dialog.TargetContext = (this.NewTranslation.Length > 0) ? this.NewTranslation : new TokenizedString(this.TargetLanguage);
                dialog.SourceSelection = sourceSelection;
                dialog.TargetSelection = targetSelection;
                dialog.SourceTerms = sourceTerms;
                dialog.TargetTerms = targetTerms;
                dialog.Language1 = this.SourceLanguage;
                dialog.Language2 = this.TargetLanguage;
                DialogResult result = dialog.Run(this);
                // Anything other than OK leaves the termbase untouched.
                if (result != DialogResult.OK)
                {
                    // do nothing
                    return true;
                }
                // Source and target terms are paired by position, and extra terms in the longer
                // list are dropped; each term is stored with its segment's display text as
                // context.
                for (int i = 0; i < dialog.SourceTerms.Count && i < dialog.TargetTerms.Count; i++)
                {
                    string sourceText = dialog.SourceTerms[i];
                    string targetText = dialog.TargetTerms[i];
                    ITokenizedString sourceString = TokenizedString.CreateFromTagged(sourceText);
                    ITokenizedString targetString = TokenizedString.CreateFromTagged(targetText);
                    TermbaseTerm sourceTerm = new TermbaseTerm(dialog.Language1, sourceString.DisplayString, dialog.SourceContext.DisplayString);
                    TermbaseTerm targetTerm = new TermbaseTerm(dialog.Language2, targetString.DisplayString, dialog.TargetContext.DisplayString);
                    dialog.DestinationTermbase.Add(sourceTerm, targetTerm);
                }
                // If the destination termbase is open in another editor, it is reloaded to show
                // the new terms.
                Editor termbaseEditor = this.Editor.RootEditor.FindContainedEditor(dialog.DestinationTermbase.DatabaseWrapper.SourceUrl);
                if (termbaseEditor != null) CommandRouter.TryInvoke(termbaseEditor, this, new FileReloadCommand());
            }
            return true;
        }

        /// <summary>
        /// When the target holds only one plain text node, that text is selected so typing replaces
        /// it; otherwise the box just gets focus.
        /// </summary>
        public void Highlight()
        {
            if (this.TargetSegmentEditor.TextControl.BoxDocument == null)
                return;
            XmlNode root = this.TargetSegmentEditor.TextControl.BoxDocument.RootNode;
            if (root.ChildNodes.Count == 1 && root.FirstChild.NodeType == XmlNodeType.Text)
            {
                this.TargetSegmentEditor.TextControl.BoxView.SetSelection(root.FirstChild);
            }
            this.TargetSegmentEditor.TextControl.BoxView.Select();
        }

        /// <summary>
        /// After the editor stores the text, Modified is reset to 0 so the target counts as saved;
        /// the result maps row indexes to their new statuses.
        /// </summary>
        protected IEnumerable<KeyValuePair<int, SegmentStatus>> InsertTranslation(bool propagate)
        {
            Dictionary<int, SegmentStatus> newRows = this.Editor.InsertTranslation(propagate);
            this.TargetSegmentEditor.Modified = 0;
            return newRows;
        }

        /// <summary>
        /// Uploads only the current pair, and nothing happens when there is no translation memory,
        /// when either side is empty, when only one side is well formed, or when translation and
        /// source are equal.
        /// </summary>
        protected void UploadString()
        {
            if (this.Editor.TranslationMemory == null)
                return;
            ITokenizedString original = this.Original;
            ITokenizedString newTranslation = this.NewTranslation;
            if (newTranslation.IsEmpty || original.IsEmpty)
                return;
            if (newTranslation.IsWellFormed != original.IsWellFormed)
                return;
            if (original.Equals(newTranslation))
                return;
            // The rank carries the selected target row's index, or 0, so UpdateCache can join the
            // result back to that row.
            int i = (this.TargetSegmentTable.SelectedRows.Count == 0) ? 0 : this.TargetSegmentTable.SelectedRows[0].Index;
            ITranslationSuggestion sugg = new TranslationSuggestion(original, newTranslation, i);
            UploadStrings(new ITranslationSuggestion[] { sugg });
        }

        /// <summary>
        /// Single-string uploads show no summary dialog.
        /// </summary>
        private void UploadStrings(IEnumerable<ITranslationSuggestion> translations)
        {
            UploadStrings(translations, false);
        }

        /// <summary>
        /// Uploads the pairs in one batch, builds a status line from the uploader's UploadInfo,
        /// reloads the memory's editor, then updates the cache and the suggestions.
        /// </summary>
        protected void UploadStrings(IEnumerable<ITranslationSuggestion> translations, bool display)
        {
            BatchUploadController uploader = new BatchUploadController(this.SourceLanguage, this.TargetLanguage, this.Editor.TranslationMemory, this.UploadSetting);
            uploader.TranslationsToUpload = translations;
            uploader.Upload();

            // Without UploadInfo it returns here, so the reload, summary, cache update and status
            // line are all skipped.
            if (uploader.UploadInfo == null)
                return;
            string status;
            switch (uploader.UploadInfo.Status)
            {
                case UploadStatus.Corrected:
                    status = string.Format("Replaced \"{0}\"", uploader.UploadInfo.TranslationMemorySegment.DisplayString);
                    break;
                case UploadStatus.New:
                    status = "Added to TM";
                    break;
                case UploadStatus.Replaced:
                    status = "Updated segment";
                    break;
                case UploadStatus.Conflict:
                    status = string.Format("Found conflict: \"{0}\"", uploader.UploadInfo.TranslationMemorySegment);
                    break;
                case UploadStatus.Duplicate:
                    status = "Already in TM";
                    break;
                default:
                    status = uploader.UploadInfo.Status.ToString();
                    break;
            }
            // if the translation memory is open in another editor, reload it.
            Editor ed = this.Editor.RootEditor.FindContainedEditor(this.Editor.TranslationMemory.ConnectionUrl);
            // The memory's editor is reloaded only when it is open and not the active editor.
            if ((ed != null) && (this.Editor.RootEditor.FindActiveContainedEditor() != ed))
            {
                CommandRouter.TryInvoke(ed, this, new FileReloadCommand());
            }
            if (display)
            {
                this.Editor.UA.Format("Uploaded {0} new segments, updated {1} segments.  Left {2} unchanged. {3} corrected from translation memory.",
                                  uploader.NewCount.ToString(), uploader.UpdatedCount.ToString(), uploader.UnchangedCount.ToString(), uploader.CorrectedCount.ToString());
                this.Editor.UA.ConfirmOK();
            }
            // This updates the TranslationCache:
            this.UpdateCache(translations, uploader.Results);
            this.LoadSuggestions();
            this.Editor.ExecContext.SetStatus(status);
        }

        /// <summary>
        /// Only pairs that came back New or Replaced go into the cache; each becomes a rank-100
        /// suggestion for its own source and a fuzzy suggestion for similar source segments, all
        /// inside one "Update Matches" operation.
        /// </summary>
        private void UpdateCache(IEnumerable<ITranslationSuggestion> translations, IDictionary<int, IUploadInfo> results)
        {
            var uploaded =
                from ui in results
                where ui.Value.Status == UploadStatus.New || ui.Value.Status == UploadStatus.Replaced
                join trans in translations on ui.Key equals trans.Rank
                select new { ExactMatch = new TranslationSuggestion(trans.SourceSegment, trans.TargetSegment, 100), RowIndex = ui.Key };

            Operation op = this.OperationOriginator.StartOperation("Update Matches");

			// Without a translation memory the similarity threshold defaults to 55.
			double fuzziness =
				this.Editor.TranslationMemory == null ?
						55 :
						this.Editor.TranslationMemory.SuggestionThreshold;
			FuzzyMatcher matcher = new FuzzyMatcher();
            foreach (var item in uploaded)
            {
                IList<ITranslationSuggestion> list;
                // If this upload item already exists in the collection of suggestions, push it to the top of the sort order,
                // and remove older instances of the same record at lower rank.
                if (this.Editor.TranslationCache.ContainsKey(item.ExactMatch.SourceSegment))
                {
                    list = this.Editor.TranslationCache[item.ExactMatch.SourceSegment];
                    // Copies of the same pair with a rank other than 100 are dropped, the rest are
                    // ordered by rank from highest to lowest, and the new exact match goes first.
                    var other = list.Where(t => (t.Rank != item.ExactMatch.Rank) && t.SourceSegment.Equals(item.ExactMatch.SourceSegment) && t.TargetSegment.Equals(item.ExactMatch.TargetSegment)).ToList();
                    list = list.Except(other).OrderByDescending(t => t.Rank).ToList();
                    list.Insert(0, item.ExactMatch);
                }
                else
                {
                    list = new List<ITranslationSuggestion>();
					list.Add(item.ExactMatch);
				}
				// The entry is removed and added again because list may now be a new List object
				// rather than the one stored in the cache.
				this.Editor.TranslationCache.Remove(item.ExactMatch.SourceSegment);
				this.Editor.TranslationCache.Add(item.ExactMatch.SourceSegment, list);

				// Length window: for a 20-character source and a threshold of 55, minLength is 11
				// and maxLength is 29, so candidates of 12 to 28 characters are compared, both
				// bounds excluded.
				int sourceLength = item.ExactMatch.SourceSegment.Length;
				double minLength = sourceLength * (fuzziness / 100);
				double maxLength = sourceLength * 2 - minLength;
				// Skips the uploaded row itself and identical sources; a candidate scoring above
				// the threshold gets the uploaded pair as a suggestion ranked by its similarity
				// score.
				var fuzzyMatches = this.SourceSegments.Where(src => src.Key.Index != item.RowIndex).Select(src => new { src = src, sLen = src.Value.Length }).Where(a => (a.sLen > Math.Ceiling(minLength)) && (a.src.Value.Length < Math.Floor(maxLength))).Where(a => !a.src.Value.Equals(item.ExactMatch.SourceSegment)).Select(a => new { src = a.src, sim = matcher.MatchSegment(a.src.Value, item.ExactMatch.SourceSegment) }).Where(a => a.sim > fuzziness).Select(a => new { SourceRow = a.src.Key.Index, SourceSegment = a.src.Value, Suggestion = new TranslationSuggestion(item.ExactMatch.SourceSegment, item.ExactMatch.TargetSegment, a.sim) });
                foreach (var s in fuzzyMatches)
                {
                    if (this.Editor.TranslationCache.ContainsKey(s.SourceSegment))
                    {
                        list = this.Editor.TranslationCache[s.SourceSegment];
                        list.Add(s.Suggestion);
                        // Sorting makes a new list, which is why it is stored back by the Remove
                        // and Add below.
                        if (list.Count > 1)
                        {
                            list = list.OrderByDescending(t => t.Rank).ToList();
                        }
                    }
                    else
                    {
                        list = new List<ITranslationSuggestion>();
                        list.Add(s.Suggestion);
                    }
					this.Editor.TranslationCache.Remove(s.SourceSegment);
					this.Editor.TranslationCache.Add(s.SourceSegment, list);
					// Only a row getting its first suggestion, whose color still reads as
					// NotStarted, is marked FuzzyMatch; rows that already have a status keep it.
					if (list.Count == 1 && RowStatusByColor(this.TargetSegmentTable.Rows[s.SourceRow]) == SegmentStatus.NotStarted)
                        TargetSegmentTable.RunSetOperation(s.SourceRow, "SegmentStatus", SegmentStatus.FuzzyMatch);
                }
            }
            // Commits every status change queued in this call as one undoable operation.
            op.Run();
        }
        #region IPaneView Members

        /// <summary>
        /// Maps the interface's Name onto the control's own Name.
        /// </summary>
        string IPaneView.Name { get { return this.Name; } set { this.Name = value; } }

        /// <summary>
        /// Maps the interface's Visible onto the control's own Visible, which raises
        /// OnVisibleChanged when it changes.
        /// </summary>
        bool IPaneView.Visible { get { return this.Visible; } set { this.Visible = value; } }

        #endregion

    }
}
