/*
 * Edits a dictionary database as two parallel grids: each Word element holds a Left term, shown in
 * the source table, and a Right term, shown in the target table. Both rows of a pair carry the
 * same XML node as their Tag. AddRow fills a pair of rows while both tables have operations and
 * selection handling suppressed. SetRowColumn writes typed terms back into the Left or Right
 * child, and InsertTranslation copies the segment boxes into the selected row as one undoable
 * operation. Plain Save is allowed but Save As and Save To are turned off, and the title reports a
 * non-savable database as "(Linked)".
 */
namespace TELTATRO.LingoEditorKit
{
	using System.Collections.Generic;
	using TELTATRO;

	using TELTATRO.AppKit;
	using TELTATRO.CoreKit;
	using TELTATRO.LingoDatabaseEditorKit;
	using TELTATRO.LingoProjectKit;
	using TELTATRO.LingoTermbaseKit;
	using TELTATRO.LingoTranslationDictionaryKit;
	using TELTATRO.LingoTranslationMemoryInterfaceKit;
    
	using TELTATRO.XmlKit;
	using TELTATRO.SqlKit;

    public class LingoDictionaryDatabaseEditor : LingoDatabaseEditor
    {
        public override string TypeLabel
        {
            get
            {
                return "Dictionary Editor";
            }
        }

        public override string RegistryRoot
        {
            get
            {
                return "LingoDictionaryDatabaseEditor";
            }
        }

        public LingoDictionaryDatabaseEditor()
        {
            HideExtension = false;
            HelpSystemCSHID = "CSHXXX";
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public override void Init()
        {
            base.Init();
        }

        protected override void PostInitCapabilities()
        {
            base.PostInitCapabilities();

            // Set after the base call so that these values override whatever the base capabilities
            // chose.
            CanSaveAs = false;
            CanSaveTo = false;
            CanSave = true;
        }

        protected override void BuildStandardToolStripItems(System.Windows.Forms.ToolStrip strip)
        {
            base.BuildStandardToolStripItems(strip);
            new PatchDatabaseCommand().AddTo(this, strip);
            new FilePropertiesCommand().AddTo(this, strip);
        }

        /// <summary>
        /// The dictionary's properties editor, in a tab of the main window at its Overview page, where
        /// "Synchronize Now..." is.
        /// </summary>
        protected override bool OnFilePropertiesCommand(CommandContext cc)
        {
            // The update path enables the command only when the root editor is an MdiEditor and a
            // file is open.
            MdiEditor main = RootEditor as MdiEditor;
            if (cc.InUpdate)
            {
                cc.Enabled = main != null && CurrentUrl != null;
                return true;
            }
            // Fully qualified: this is the class of the same name in LingoDatabaseEditorKit, not
            // the editor defined here.
            var properties = new LingoDatabaseEditorKit.LingoDictionaryDatabaseEditor();
            properties.Open(CurrentUrl);
            properties.PropertiesDialog.ShowPage("Overview");
            main.AddContainedEditor(properties);
            return true;
        }

        protected override IDatabaseWrapper CreateDatabaseWrapper()
        {
            return DictionaryDatabaseWrapper.Create(this.Document);
        }

        /// <summary>
        /// The pairs the search returned, as Word elements: the Left term is the source of a row,
        /// the Right one its translation.
        /// </summary>
        public override System.Xml.XmlNode RootDataElement
        {
            // Without a loaded database document, the base class supplies the root.
            get { return DatabaseDocument == null ? base.RootDataElement : DatabaseDocument.DocumentElement; }
        }

        public override string CreateNewItemSource()
        {
            // The template for a new item is a pair with empty Left and Right terms.
            return "<Word><Left/><Right/></Word>";
        }

        /// <summary>The pair's row goes into both tables; they stay quiet until both have it.</summary>
        public override void AddRow(System.Xml.XmlNode node)
        {
            // The counters are raised rather than set, so nested suppressions stack; the finally
            // block lowers each one again, even when a step throws.
            ++SourceSegmentTable.DisableOperations;
            ++TargetSegmentTable.DisableOperations;
            ++SourceSegmentTable.InSetSelection;
            ++TargetSegmentTable.InSetSelection;
            try
            {
                Rows.Add(node);
                System.Windows.Forms.DataGridViewRow source = SpawnNewRow(SourceSegmentTable);
                System.Windows.Forms.DataGridViewRow target = SpawnNewRow(TargetSegmentTable);
                // Both grid rows point at the one pair node, so either table can reach it.
                source.Tag = target.Tag = node;
                DictionaryDatabaseWrapper dictionary = DatabaseWrapper as DictionaryDatabaseWrapper;
                // When the wrapper is not a DictionaryDatabaseWrapper, the language name is looked
                // up for null.
                source.Cells["SourceLanguage"].Value = XmlLanguageManager.Shared.GetName(dictionary == null ? null : dictionary.LeftLanguage);
                target.Cells["TargetLanguage"].Value = XmlLanguageManager.Shared.GetName(dictionary == null ? null : dictionary.RightLanguage);
                // A missing Left or Right child shows as an empty term (see ShowTerm).
                ShowTerm(SourceSegmentTable, source.Index, "Source", node["Left"]);
                ShowTerm(TargetSegmentTable, target.Index, "Translation", node["Right"]);
                ResetEmptyNote();
            }
            finally
            {
                --SourceSegmentTable.DisableOperations;
                --TargetSegmentTable.DisableOperations;
                --SourceSegmentTable.InSetSelection;
                --TargetSegmentTable.InSetSelection;
            }
        }

        static void ShowTerm(GridViewEditorKit.GridViewPaneView table, int index, string column, System.Xml.XmlNode term)
        {
            // The cell's Tag keeps the tokenized string for later comparison and editing, and its
            // Value shows the display text; a null term becomes an empty string.
            ITokenizedString text = TextUtilitiesKit.TokenizedString.Create(term == null ? string.Empty : term.InnerText);
            table[column, index].Tag = text;
            table[column, index].Value = text.DisplayString;
        }

        /// <summary>The selected row takes the terms of the segment boxes, as one undoable step; a pair has no status.</summary>
        public override Dictionary<int, SegmentStatus> InsertTranslation(bool propagate)
        {
            var rows = new Dictionary<int, SegmentStatus>();
            // Unless exactly one row is selected in each table, nothing changes and the empty map
            // is returned.
            if (SourceSegmentTable.SelectedRows.Count != 1 || TargetSegmentTable.SelectedRows.Count != 1)
                return rows;
            // The target table's selected index is used for both tables, because the two tables
            // hold their rows in step.
            int index = TargetSegmentTable.SelectedRows[0].Index;
            // Both set operations run inside this one operation, so a single undo reverts them.
            Operation op = StartOperation("Translation");
            // A term is only set when it differs from the cell's current Tag, so an unchanged term
            // adds no undo step.
            if (Original != null && !Original.Equals(SourceSegmentTable["Source", index].Tag))
                SourceSegmentTable.RunSetOperation(index, "Source", Original);
            if (NewTranslation != null && !NewTranslation.Equals(TargetSegmentTable["Translation", index].Tag))
                TargetSegmentTable.RunSetOperation(index, "Translation", NewTranslation);
            op.Run();
            return rows;
        }

        /// <summary>A term typed in a row goes to its pair's Left or Right element.</summary>
        protected override object SetRowColumn(int index, string attribute, PropertyPath rootpath, object value)
        {
            if (attribute != "Source" && attribute != "Translation")
                return base.SetRowColumn(index, attribute, rootpath, value);
            // A value that is not already tokenized is converted to text first; for example, a
            // plain string "cat" becomes a tokenized "cat".
            ITokenizedString text = value as ITokenizedString ?? TextUtilitiesKit.TokenizedString.Create(System.Convert.ToString(value));
            // The display index is mapped to the underlying row index before the node is fetched,
            // because the grid's display order can differ from the order of Rows.
            System.Xml.XmlNode node = GetNodeAt(SourceSegmentTable.DisplayIndex2SrcIndex(index)) as System.Xml.XmlNode;
            if (node != null)
                XmlNodeWrapper.AquireChild(node, attribute == "Source" ? "Left" : "Right").InnerText = text.DisplayString;
            GridViewEditorKit.GridViewPaneView table = attribute == "Source" ? SourceSegmentTable : TargetSegmentTable;
            table[attribute, index].Tag = text;
            table[attribute, index].Value = text.DisplayString;
            return text.DisplayString;
        }

        public override string ComputeTitle()
        {
            // With no file open there is no file name to build a title from.
            if (CurrentUrl == null)
            {
                return base.ComputeTitle();
            }
            string title = XmlLanguageManager.Shared.GetFullName(CurrentUrl.GetFileName());
            if (!CanSave)
            {
                title += " ";
                title += "(Linked)";
            }
            // Any nonzero Modified count marks the title, for example "Name (Linked)*".
            if (Modified != 0)
            {
                title += "*";
            }
            return title;
        }
    }
}
