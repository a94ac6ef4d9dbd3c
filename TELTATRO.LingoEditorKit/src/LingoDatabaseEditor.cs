/*
 * An abstract grid editor over a Lingo database, with a factory that picks the concrete editor for
 * a url. On open, a subclass supplies a database wrapper, which is then connected. Search queries
 * that wrapper with the registry filter. For a translation memory it also passes the language-pair
 * filter and the page window given by Offset and RowsPerPage. LoadData refills the source and
 * target tables and shows an empty note when the last search counted nothing. The paging, search
 * and language-pair commands change CurrentPage or LanguagePairFilter and then call SearchAndLoad,
 * so the last search's count is what paging works from.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Reflection;
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.GridViewEditorKit;
using TELTATRO.LingoDatabaseEditorKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoProjectKit;
using TELTATRO.LingoTermbaseKit;
using TELTATRO.LingoTranslationDictionaryKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;
using TELTATRO.LocalizationEditorKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.XmlKit;
using TELTATRO.XliffKit;

namespace TELTATRO.LingoEditorKit {
    /// <summary>
    /// A base for the Lingo database editors (dictionary, termbase and
    /// translation memory). The rows are searched through the database wrapper
    /// and shown page by page, optionally filtered by a language pair.
    ///
    /// This serves as a base for specialized editors by overriding LoadData()
    /// and LoadRowStyles().
    /// </summary>
    [CmdUI.CmdUISink]
    public abstract partial class LingoDatabaseEditor: LingoEditor
    {
        /// <summary>
        /// Called by OnOpened on each open; the result is kept in DatabaseWrapper and disposed with
        /// the editor.
        /// </summary>
        protected abstract IDatabaseWrapper CreateDatabaseWrapper();

        /// <summary>
        /// The six checks are independent, and a later match overwrites an earlier one. The
        /// extension is only consulted when OpenAs is null or empty, so an explicit OpenAs wins:
        /// OpenAs "litdb" on a file ending in mcddb gives a termbase editor. With no match, null is
        /// returned.
        /// </summary>
        public static Editor CreateEditor(IUrl url)
        {
            IEditor e = null;

            if (url.OpenAs == "mcddb") {
                e = new LingoDictionaryDatabaseEditor();
            }

            if (String.IsNullOrEmpty(url.OpenAs) && url.HasExtensionIn("mcddb")) {
                e = new LingoDictionaryDatabaseEditor();
            }

            if (url.OpenAs == "litdb") {
                e = new LingoTermbaseDatabaseEditor();
            }

            if (String.IsNullOrEmpty(url.OpenAs) && url.HasExtensionIn("litdb")) {
                e = new LingoTermbaseDatabaseEditor();
            }

            if (url.OpenAs == "lidb") {
                e = new LingoTranslationMemoryDatabaseEditor();
            }

            if (String.IsNullOrEmpty(url.OpenAs) && url.HasExtensionIn("lidb")) {
                e = new LingoTranslationMemoryDatabaseEditor();
            }

            return e as Editor;
        }

        public LingoDatabaseEditor() : base(null)
        {
        }

        #region Base Class Overrides

        /// <summary>Rows holds the entry of each row, in the order loaded, whatever the sort.</summary>
        public override bool UseRowNodes
        {
            get { return true; }
        }

        /// <summary>
        /// Open the editor on urL, buils/fetch document
        /// </summary>
        protected override void OnOpened()
        {
            try {
                // ComputeFullCount is set before Connect, so searches report a full count in
                // LastFullCount, which becomes SearchResultCount.
                DatabaseWrapper = CreateDatabaseWrapper();
                DatabaseWrapper.ExecContext = ExecContext;
                DatabaseWrapper.ComputeFullCount = true;
                DatabaseWrapper.Connect();
            } catch (ApplicationException ex) {
                // Only an ApplicationException is caught here; its message is shown and opening
                // goes on. Search and the command handlers test DatabaseWrapper for null rather
                // than relying on a successful connection.
                UA.ConfirmOK(ex.Message);
            }

            SmallImage = SmallTypeImage = ApplicationResources.Shared.ExternalImageManager.GetSmallImageForExtension(CurrentUrl);
            base.OnOpened();
        }

        public override void OnAfterNewAdded(CommandContext cc)
        {
            // Clears the "(no results found)" note so the added row is not hidden behind it on an
            // empty result.
            ResetEmptyNote();
            base.OnAfterNewAdded(cc);
            // The target selection handler is called directly to bring the tables in line with the
            // new row. The current cell then moves to the first selected target row, keeping its
            // column, which needs at least one selected row there.
            TargetSegments_SelectionChanged(null, null);
            TargetSegmentTable.CurrentCell = TargetSegmentTable.SelectedRows[0].Cells[TargetSegmentTable.CurrentCell.ColumnIndex];
        }

        protected override void SetAcceptableTranslation(int rowIndex, ITranslationSuggestion suggestion)
        {
            // Both segments of the suggestion are written with an empty property path. The status
            // is not touched, because SetProposedStatus does nothing in this editor.
            SetRowColumn(rowIndex, "Source", new PropertyPath(), suggestion.SourceSegment);
            SetRowColumn(rowIndex, "Translation", new PropertyPath(), suggestion.TargetSegment);
        }

        protected override void SetProposedStatus(int rowIndex, SegmentStatus newStatus)
        {
        }

        /// <summary>
        /// The row count is not initialised here; Count reads SearchResultCount, which Search sets.
        /// </summary>
        protected override void InitCount()
        {
            // Not implemented
        }

        /// <summary>
        /// A null value means no language filter: Search then passes null codes, and the chooser
        /// shows "All Languages".
        /// </summary>
        protected LanguagePair LanguagePairFilter { get; set; }

        /// <summary>
        /// Returns nice document type name to user
        /// </summary>
        public override string TypeLabel
        {
            get { return "Database Editor"; }
        }

        /// <summary>
        /// Used when building system registry database name
        /// </summary>
        public override string RegistryRoot
        {
            get { return "LingoDatabaseEditor"; }
        }

        public override string SourceLanguage
        {
            // The languages come from the pane view, not from LanguagePairFilter.
            get { return this.PaneView.SourceLanguage; }
        }

        public override string TargetLanguage
        {
            get { return this.PaneView.TargetLanguage; }
        }

        protected override void Dispose(bool disposing)
        {
            // The wrapper is disposed only on an explicit dispose and only if one was created.
            if (disposing && DatabaseWrapper != null) {
                DatabaseWrapper.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// DatabaseEditor propagates corrections towards the database, not the file
        /// </summary>
        /// <returns>file name without extensions and optional change indicators</returns>
        public override string ComputeTitle()
        {
            // With no url the base title is used. Otherwise "terms.litdb" gives "terms", and
            // "terms*" while Modified is nonzero.
            if (CurrentUrl == null) {
                return base.ComputeTitle();
            }

            string name = CurrentUrl.NameWithoutExtension;
            if (Modified != 0) {
                name += "*";
            }

            return name;
        }

        #endregion

        /// <summary>
        /// LanguagePair filters rows by specified languages, initialized from
        /// the current project.
        /// </summary>
        public override void Init()
        {
            base.Init();
            IProject project = this.RootEditor.GetCurrentProject();
            if (project != null) {
                // GetLanguagesFromProject returns null for a project type without both language
                // properties, and that leaves the editor unfiltered.
                LanguagePairFilter = GetLanguagesFromProject(project);
            }
        }

        protected override BaseLingoEditorPaneView CreatePaneView()
        {
            return new LingoDatabaseEditorPaneView();
        }

        protected override void PostInitCapabilities()
        {
            base.PostInitCapabilities();
            // Changes go back into the open database only: Save is allowed, while Save As, Save To
            // and auto reload are turned off.
            CanSaveAs = false;
            CanSaveTo = false;
            CanSave = true;
            CanAutoReload = false;

            MarkDeleted = true;
            CanDelete = true;
        }

        protected override void LoadColumns(GridViewPaneView view)
        {
            // Both sort-order columns are loaded first, so the text columns come after them.
            LoadSortOrderColumn(SourceSegmentTable, true);
            LoadSortOrderColumn(TargetSegmentTable, false);

            // One wrapping style, using the view's font, is shared by all four text columns.
            DataGridViewCellStyle dataGridCellStyle = new DataGridViewCellStyle();
            dataGridCellStyle.WrapMode = DataGridViewTriState.True;
            dataGridCellStyle.Font = view.DefaultCellStyle.Font;

            // Each column is added only if it is absent, so repeated calls do not duplicate
            // columns. The two language columns are left out of searching, and Source and
            // Translation take the remaining width.
            if (SourceSegmentTable.Columns["SourceLanguage"] == null) {
                DataGridViewTextBoxColumn column = SourceSegmentTable.AddStandardTextColumn("SourceLanguage", "Source Language", true);
                column.DefaultCellStyle = dataGridCellStyle;
                SourceSegmentTable.SetSearchable(column, false);
            }

            if (SourceSegmentTable.Columns["Source"] == null) {
                DataGridViewTextBoxColumn column = SourceSegmentTable.AddStandardTextColumn("Source", "Source", true);
                column.DefaultCellStyle = dataGridCellStyle;
                column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }

            if (TargetSegmentTable.Columns["TargetLanguage"] == null) {
                DataGridViewTextBoxColumn column = TargetSegmentTable.AddStandardTextColumn("TargetLanguage", "Target Language", true);
                column.DefaultCellStyle = dataGridCellStyle;
                TargetSegmentTable.SetSearchable(column, false);
            }

            if (TargetSegmentTable.Columns["Translation"] == null) {
                DataGridViewTextBoxColumn column = TargetSegmentTable.AddStandardTextColumn("Translation", "Translation", true);
                column.DefaultCellStyle = dataGridCellStyle;
                column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            }
        }

        protected override object SetRowColumn(int index, string attribute, PropertyPath rootpath, object value)
        {
            // Adds nothing to the base behaviour.
            return base.SetRowColumn(index, attribute, rootpath, value);
        }

        #region 
        protected override object GetRowColumn(int index, string attribute, PropertyPath rootpath)
        {
            // The language columns read xml:lang from the XmlNode held in the cell's Tag and give
            // an empty string when the attribute is missing. The Tag must be an XmlNode for this
            // to work.
            if (attribute == "SourceLanguage") {
                XmlNode node = SourceSegmentTable[attribute, index].Tag as XmlNode;
                return node.GetAttributeString("xml:lang", String.Empty);
            }

            if (attribute == "TargetLanguage") {
                XmlNode node = TargetSegmentTable[attribute, index].Tag as XmlNode;
                return node.GetAttributeString("xml:lang", String.Empty);
            }

            return base.GetRowColumn(index, attribute, rootpath);
        }

        /// <summary>
        /// Nodes are not loaded row by row here; the rows come from base.LoadData.
        /// </summary>
        protected override void LoadNode(XmlNode node, DataGridViewRow row)
        {
        }
        #endregion

        /// <summary>
        /// Load data into the DataGridView this is used to start virtualized
        /// editing in percieved same table as the editor (although multiple tables
        /// are maintained).
        /// </summary>
        protected override void LoadData()
        {
            try {
                // These counters are raised so that grid operations and selection handling stay
                // quiet during the refill. The finally block lowers every one of them, so they
                // stay balanced even if base.LoadData throws.
                Loading++;

                Rows.Clear();
                SourceSegmentTable.Rows.Clear();
                TargetSegmentTable.Rows.Clear();

                SourceSegmentTable.DisableOperations++;
                TargetSegmentTable.DisableOperations++;
                SourceSegmentTable.InSetSelection++;
                TargetSegmentTable.InSetSelection++;

                // A search that counted 0 results leaves all three collections empty and shows the
                // note instead of loading.
                if (SearchResultCount == 0) {
                    SetEmptyNote("(no results found)");
                } else {
                    ResetEmptyNote();
                    base.LoadData();
                }
            } finally {
                SourceSegmentTable.DisableOperations--;
                TargetSegmentTable.DisableOperations--;
                SourceSegmentTable.InSetSelection--;
                TargetSegmentTable.InSetSelection--;
                Loading--;
            }
        }

        /// <summary>
        /// RowStyles are loaded for the source table first and then for the
        /// translation table.
        /// </summary>
        protected override void LoadRowStyles()
        {
            try {
                // The base styles whichever table GridView points at. Pointing it at the source
                // table first and then, in the finally block, at the target table styles both
                // tables in that order, and GridView is left on the target table even after an
                // exception.
                GridView = SourceSegmentTable;
                base.LoadRowStyles();
            } finally {
                GridView = TargetSegmentTable;
            }

            base.LoadRowStyles();
        }

        #region Support Functions

        protected override void Search()
        {
            // The counts are reset first, so with no wrapper the count stays 0 and LoadData shows
            // the empty note.
            SearchResultFullCount = 0;
            SearchResultCount = 0;

            if (DatabaseWrapper != null) {
                // The filter text comes from the registry under "Filter", with "*" when none is
                // stored.
                string filt = Registry.GetString("Filter", "*");

                var lpDatabaseWrapper = DatabaseWrapper as LingoTranslationMemoryDatabaseWrapper;

                // Lexical or Terminology
                if (lpDatabaseWrapper == null) {
                    // Dictionaries and termbases are searched without a language pair or page
                    // window, and their full count becomes the result count.
                    DatabaseDocument = DatabaseWrapper.Search(filt);
                    SearchResultCount = DatabaseWrapper.LastFullCount;
                    return;
                }

                if (LanguagePairFilter != null) {
                    // A translation memory gets the page window and, when a filter is set, its two
                    // language codes; null codes mean no filter.
                    DatabaseDocument = lpDatabaseWrapper.Search(filt, LanguagePairFilter.SourceLanguage.Code, LanguagePairFilter.TargetLanguage.Code, Offset, RowsPerPage);
                } else {
                    DatabaseDocument = lpDatabaseWrapper.Search(filt, null, null, Offset, RowsPerPage);
                }

                SearchResultCount = lpDatabaseWrapper.LastFullCount;
            }
        }

        private LanguagePair GetLanguagesFromProject(IProject proj)
        {
            // The project's properties are read through reflection on the project's own type, which
            // is part of this program. SourceLanguage gives the source, and Language gives the target.
            // A project type without them gives no pair, so all languages are shown.
            string propName = "Language";
            string propSourceName = "SourceLanguage";
            var loadedType = proj.GetType();
            PropertyInfo sourceProperty = loadedType.GetProperty(propSourceName);
            PropertyInfo targetProperty = loadedType.GetProperty(propName);
            if (sourceProperty == null || targetProperty == null) {
                return null;
            }
            var sourceGetter = sourceProperty.GetGetMethod();
            var targetGetter = targetProperty.GetGetMethod();

            string sourcelang = (string) sourceGetter.Invoke(proj, new Object[] { });
            string targetlang = (string) targetGetter.Invoke(proj, new Object[] { });

            return new LanguagePair(sourcelang, targetlang);
        }

        #endregion

        #region TermbasePaging Functions

        /// <summary>
        /// Count aliases SearchResultCount, so the base paging logic uses the full count of the
        /// last search.
        /// </summary>
        protected override int Count
        {
            get { return SearchResultCount; }
            set { SearchResultCount = value; }
        }

        protected override void GoToPage(int p)
        {
            // The page is stored before the reload so that the search uses the new page.
            // Afterwards the first row of each table is selected, so a row is selected after every
            // page change.
            CurrentPage = p;
            this.SearchAndLoad();
            UpdateUI();

            if (SourceSegmentTable.Rows.Count > 0) {
                SourceSegmentTable.Rows[0].Selected = true;
            }

            if (TargetSegmentTable.Rows.Count > 0) {
                TargetSegmentTable.Rows[0].Selected = true;
            }
        }

        #endregion

        #region Build

        protected override void BuildAcceleratorTable()
        {
            base.BuildAcceleratorTable();
            // Return is mapped to moving down, so Enter steps to the next row.
            AddAccelerator(new EditMoveDownCommand(), Keys.Return);
        }

        /// <summary>
        /// Modify the Standard Strip items to reflect specific for the Lingo
        /// Database editors. This means adding search text box, languag filter,
        /// page selector' and more.
        /// </summary>
        protected override void BuildStandardToolStripItems(ToolStrip strip)
        {
            // a main menu with more text
            if (!this.CanUseMenuStrip && this.TypeLabel != null) {
                // The type label is added to the strip only when no menu strip is used.
                Command.AddLabelTo(strip, TypeLabel);
            }

            if (this.EnableInfoBar) {
                new ViewToggleShowInfoBarCommand().AddTo(this, strip);
            }

            // Items appear in the order they are added: new and delete, then search, language, the
            // four page buttons, and the page index and count.
            new EditNewCommand().AddTo(this, strip);
            new EditDeleteCommand().AddTo(this, strip);
            Command.AddSeparatorTo(strip);

            Command.AddLabelTo(strip, "Search:");
            new ViewSearchFilterCommand().AddTo(this, strip);
            Command.AddSeparatorTo(strip);

            Command.AddLabelTo(strip, "Language:");
            new ToolsChooseLanguagePairCommand().AddTo(this, strip);
            Command.AddSeparatorTo(strip);

            new NavigateFirstPageCommand().AddTo(this, strip);
            new NavigatePreviousPageCommand().AddTo(this, strip);
            new NavigateNextPageCommand().AddTo(this, strip);
            new NavigateLastPageCommand().AddTo(this, strip);
            Command.AddSeparatorTo(strip);

            new NavigatePageIndexCommand().AddTo(this, strip);
            new NavigatePageCountCommand().AddTo(this, strip);
        }

        #endregion

        #region OnCommand

        public override bool OnCommand(CommandContext cc)
        {
            // Commands are dispatched by their type. Each handler returns true to mark the command
            // as handled, and any other command goes to the base.
            if (cc.Command is ToolsFillDictionaryCommand) {
                return OnToolsFillDictionaryCommand(cc);
            }

            if (cc.Command is ToolsSetupDictionariesCommand) {
                return OnToolsSetupDictionariesCommand(cc);
            }

            if (cc.Command is ToolsChooseLanguagePairCommand) {
                return OnToolsChooseLanguagePairCommand(cc);
            }

            if (cc.Command is PatchDatabaseCommand) {
                return OnPatchDatabaseCommand(cc);
            }

            return base.OnCommand(cc);
        }

        protected virtual bool OnToolsFillDictionaryCommand(CommandContext cc)
        {
            if (cc.InUpdate) {
                // Enabled only while a wrapper exists; running the command does nothing here
                // beyond reporting it as handled.
                cc.Enabled = (DatabaseWrapper != null);
                return true;
            }

            return true;
        }

        protected virtual bool OnPatchDatabaseCommand(CommandContext cc)
        {
            if (cc.InUpdate) {
                // Enabled with both a wrapper and a document. Running it casts the wrapper to a
                // dictionary wrapper, so it assumes the dictionary editor.
                cc.Enabled = DatabaseWrapper != null && Document != null;
                return true;
            }

            ((LingoDictionaryDatabaseWrapper) DatabaseWrapper).AssignSyncIds();
            return true;
        }

        protected virtual bool OnToolsChooseLanguagePairCommand(CommandContext cc)
        {
            if (cc.InUpdate) {
                // Enabled once a search has produced a document. The item list is rebuilt only
                // when asked for, and the shown value is the current filter.
                cc.Enabled = (DatabaseDocument != null);
                if (cc.LoadNewItems) {
                    DialogItemList languagepairdialogitems = new DialogItemList();
                    LoadLanguagePairs(languagepairdialogitems);
                    cc.Items = languagepairdialogitems;
                }

                cc.Value = LanguagePairFilter;
                return true;
            }

            // The chosen item's value: a LanguagePair, or null for "All Languages", which clears
            // the filter.
            var languagePair = cc.Argument as LanguagePair;

            // With unsaved changes, Cancel aborts, Yes saves first and aborts if the save fails,
            // and No carries on, so the reload below drops those changes.
            if (Modified != 0) {
                StringBuilder msg = new StringBuilder();
                msg.AppendLine("You need to save or discard changes before changing the language filter.");
                msg.AppendLine("Select 'Yes' to save changes to database and reload with the new filter.");
                msg.AppendLine("Select 'No' to discard changes and reload with the new filter");
                UA.Format(msg.ToString());
                DialogResult res = UA.ConfirmYesNoCancel();
                if (res == DialogResult.Cancel) {
                    cc.Aborted = true;
                    return true;
                }

                if (res == DialogResult.Yes) {
                    if (!Save()) {
                        cc.Aborted = true;
                        return true;
                    }
                }
            }

            LanguagePairFilter = languagePair;

            // The new filter always starts from the first page before the search and reload.
            CurrentPage = 0;

            SearchAndLoad();
            SelectPrimary();

            // The selection is reset to the first row, if any, after the reload.
            GridView.ClearSelection();
            if (GridView.RowCount > 0) {
                GridView.Rows[0].Selected = true;
            }

            return true;
        }

        protected virtual void LoadLanguagePairs(DialogItemList list)
        {
            list.Clear();
            // A null item stands for no filter and is always offered first, even when the
            // database is not a translation memory.
            list.Add(new DialogItem(null, "All Languages"));

            var lpDbWrapper = DatabaseWrapper as LingoTranslationMemoryDatabaseWrapper;
            if (lpDbWrapper == null) {
                return;
            }

            IEnumerable<AppKit.DialogItem> matchingDialogItems;

            // When a filter is set, Union adds it to the database's pairs, so it stays in the list
            // even if the database lacks it. Union drops duplicates by the pair type's equality,
            // and the result is sorted by source, then target language. Without a filter the
            // wrapper's order is kept.
            if (LanguagePairFilter != null) {
                var languagepairs = lpDbWrapper.GetLanguagePairs();
                var currentLangPairs = languagepairs.Union(new LanguagePair[] { LanguagePairFilter });
                matchingDialogItems = from p in currentLangPairs
                                      orderby p.SourceLanguage, p.TargetLanguage
                                      select new DialogItem(p, p.ToString());
            } else {
                var languagepairs = lpDbWrapper.GetLanguagePairs();
                matchingDialogItems = from p in languagepairs
                                      select new DialogItem(p, p.ToString());
            }

            list.AddRange(matchingDialogItems);
        }

        protected override bool OnViewSearchFilterCommand(CommandContext cc)
        {
            // The base decides the state. During an update it is returned as is; on execution a
            // true state sends the editor back to page 0 with a fresh search.
            bool state = base.OnViewSearchFilterCommand(cc);
            if (cc.InUpdate) {
                return state;
            }

            if (state) {
                GoToPage(0);
            }

            // The first source row is selected whether or not a new search ran.
            SourceSegmentTable.ClearSelection();
            if (SourceSegmentTable.RowCount > 0) {
                SourceSegmentTable.Rows[0].Selected = true;
            }

            return state;
        }

        #endregion
    }
}
