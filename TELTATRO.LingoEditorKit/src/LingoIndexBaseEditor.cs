using TELTATRO.AppKit;
using TELTATRO.GridViewEditorKit;
using TELTATRO.LingoProjectKit;
using TELTATRO.XmlKit;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace TELTATRO.LingoEditorKit
{
    /// <summary>
    /// A base class for editors backed by a string map. The entries of the map
    /// are paged into the source/translation tables, which form the core editor.
    /// </summary>
    public abstract class LingoIndexBaseEditor : LingoEditor
    {
        public LingoStringMap Map { get; internal set; }

        /// <summary>The editor's own copy of the map as saved: the rows are its entries, and Save takes them into Map.</summary>
        LingoStringMap mEdited;

        public LingoIndexBaseEditor(LingoProject p) : base(p)
        {

        }

        protected override void SetSourceRowStatus(int sourceRow, SegmentStatus status)
        {
            // Rows is a page of the map, so the entry at a row is found by the row index alone,
            // not by map position. The cast assumes every row holds a map entry.
            LingoStringMapEntry e = Rows[sourceRow] as LingoStringMapEntry;
            e.Status = status;
            base.SetSourceRowStatus(sourceRow, status);
        }

        protected override void LoadData()
        {
            // The subclasses set Map only when the editor has opened; the page is loaded then.
            if (Map != null)
            {
                LoadNodes();
            }
        }

        protected override void OnOpened()
        {
            base.OnOpened();
            if (Map != null)
                mEdited = new LingoStringMap(Map.Url, Map.Document.DocumentElement.Name);
            LoadData();
        }

        #region ReWrite from XDE
        protected override void LoadNodes()
        {
            try
            {
                // Loading, DisableOperations and InSetSelection are counters, so nested loads are
                // allowed. Each increment here is undone in the finally block, even when filling
                // the page throws.
                Loading++;

                // All three lists are cleared together so that row i of Rows, of the source table
                // and of the target table always name the same entry.
                Rows.Clear();
                SourceSegmentTable.Rows.Clear();
                TargetSegmentTable.Rows.Clear();

                SourceSegmentTable.DisableOperations++;
                TargetSegmentTable.DisableOperations++;
                SourceSegmentTable.InSetSelection++;
                TargetSegmentTable.InSetSelection++;

                // Only the current page is shown. With Offset 200 and RowsPerPage 100, map entries
                // 200 to 299 become rows 0 to 99. A short last page just yields fewer rows.
                foreach (LingoStringMapEntry stringMapEntry in mEdited.Entries.Skip(Offset).Take(RowsPerPage)) {
                    var sourceRow = SpawnNewRow(SourceSegmentTable);
                    var targetRow = SpawnNewRow(TargetSegmentTable);

                    // Both rows are tagged with the same entry, so an edit reached from either
                    // table changes one shared object.
                    sourceRow.Tag = stringMapEntry;
                    targetRow.Tag = stringMapEntry;

                    Rows.Add(stringMapEntry);
                    sourceRow.Cells["Source"].Value = stringMapEntry.SourceTokenizedString.DisplayString;
                    sourceRow.Cells["Source"].Tag = stringMapEntry.SourceTokenizedString;
                    targetRow.Cells["Translation"].Value = stringMapEntry.TargetTokenizedString.DisplayString;
                    targetRow.Cells["Translation"].Tag = stringMapEntry.TargetTokenizedString;
                    SegmentStatus status = stringMapEntry.Status;
                    // An entry with no status is shown as machine translated when a translation
                    // memory is attached. Only the grid cell gets this value; the entry itself
                    // keeps None until a status is set.
                    if (status == SegmentStatus.None && TranslationMemory != null) {
                        status = SegmentStatus.MachineTranslated;
                    }

                    targetRow.Cells["SegmentStatus"].Value = status;
                    targetRow.Cells["SegmentStatus"].Tag = status;
                    PaneView.HighlightRowStatus(sourceRow.Index, status);
                }

                // Suggestions are cached after the page is filled so they match the rows now
                // loaded.
                CacheSuggestions();
            }
            finally
            {
                SourceSegmentTable.DisableOperations--;
                TargetSegmentTable.DisableOperations--;
                SourceSegmentTable.InSetSelection--;
                TargetSegmentTable.InSetSelection--;
                Loading--;
            }
        }

        protected override object SetRowColumn(int index, string attribute, CoreKit.PropertyPath rootpath, object value)
        {
            // The index is a display position, which sorting can change. It is mapped back to the
            // load order before Rows is used.
            int row = TargetSegmentTable.DisplayIndex2SrcIndex(index);
            // Status is handled before the entry lookup because SetSourceRowStatus finds the entry
            // itself and also writes it onto the entry.
            if (attribute == "SegmentStatus") {
                SegmentStatus segstatus = (SegmentStatus) value;
                SetSourceRowStatus(row, segstatus);
                // The cell is addressed by display index, while the status is stored through the
                // source row.
                TargetSegmentTable[attribute, index].Value = segstatus;
                TargetSegmentTable[attribute, index].Tag = segstatus;
                return GetStatusRepresentation(segstatus);
            }

            var entry = Rows[row] as LingoStringMapEntry;

            if (attribute == "Translation") {
                // Only the entry is updated here. The returned display string is what the caller
                // shows in the cell.
                entry.TargetTokenizedString = (ITokenizedString)value;
                return entry.TargetTokenizedString.DisplayString;
            }

            return base.SetRowColumn(index, attribute, rootpath, value);
        }

        public override void SetColumn(XmlNode root, string attribute, string value)
        {
            if (attribute == "Source") {
                // In the XML form a row keeps its source text under Key and its translation under
                // NewValue. GetColumn reads the same two child names.
                XmlNode node = root.AquireChild("Key");
                node.InnerText = value;
                return;
            }

            if (attribute == "Translation") {
                XmlNode node = root.AquireChild("NewValue");
                node.InnerText = value;
                return;
            }

            base.SetColumn(root, attribute, value);
        }

        public override object GetColumn(XmlNode root, string attribute)
        {
            if (attribute == "Source") {
                // A missing child gives null rather than an empty tokenized string.
                XmlNode node = root.LookupChild("Key");
                if (node != null) {
                    return TextUtilitiesKit.TokenizedString.Create(node.InnerText);
                }

                return null;
            }

            if (attribute == "Translation") {
                XmlNode node = root.LookupChild("NewValue");
                if (node != null) {
                    return TextUtilitiesKit.TokenizedString.Create(node.InnerText);
                }

                return null;
            }

            return base.GetColumn(root, attribute);
        }

        protected override object GetRowColumn(int index, string attribute, CoreKit.PropertyPath rootpath)
        {
            int row = TargetSegmentTable.DisplayIndex2SrcIndex(index);
            LingoStringMapEntry entry = (LingoStringMapEntry) Rows[row];

            if (attribute == "Source") {
                return entry.SourceTokenizedString;
            }

            if (attribute == "Translation") {
                return entry.TargetTokenizedString;
            }

            return base.GetRowColumn(index, attribute, rootpath);
        }

        public override object GetDisplayColumn(XmlNode root, string attribute)
        {
            return base.GetDisplayColumn(root, attribute);
        }
        #endregion

        public override bool UseRowNodes
        {
            get { return true; }
        }

        // A row is an entry of the map, which no split or join in the grid makes or merges.
        protected override bool OnEditSplitSegmentCommand(CommandContext cc)
        {
            cc.Enabled = false;
            return true;
        }

        protected override bool OnEditJoinSegmentsCommand(CommandContext cc)
        {
            cc.Enabled = false;
            return true;
        }

        /// <summary>
        /// To save a string map to a file, we have to ensure that everything is
        /// cached first. Here this means, that the source/translation column
        /// matrix has to be applied back to the string map.
        /// </summary>
        public override bool Save()
        {
            // Edits live only in the editor's copy until they are cached. Its entries (of every
            // page) are written back into the map before the base save runs, so they are part of
            // what is saved.
            if (Modified != 0) {
                Map.CacheFromEditor(mEdited.Entries.Cast<object>().ToList(), 0, mEdited.Count);
            }

            return base.Save();
        }

        /// <summary>Set once the editor saved the map.</summary>
        bool mSaved;

        protected override void OnSaved()
        {
            base.OnSaved();
            mSaved = true;
        }

        /// <summary>
        /// Closing does what Project > Update Topics does, as the info bar says: the saved
        /// translations are written into the topics (only when the editor saved some). Cancel there keeps the editor open.
        /// </summary>
        public override bool PerformClose()
        {
            if (!base.PerformClose())
                return false;
            return !mSaved || CommandRouter.TryInvoke(RootEditor, this, new LingoMdiEditorApi.ProjectUpdateTopicsCommand());
        }

        /// <summary>
        /// Save with status setting
        /// </summary>
        public override System.IO.MemoryStream SaveToMemory(CoreKit.IUrl url)
        {
            FileTranslationStatus status = Project.GetTranslationStatus(url);
            // The first modified save of an untranslated file moves it to in-progress. Other
            // status codes are left as they are.
            if (status.Code == "untranslated" && this.Modified > 0) {
                Project.SetTranslationStatus(url, FileTranslationStatus.StatusWithCode("in-progress"));
            }

            return Map.SaveToMemory(url);
        }
        #region
        public override IEnumerable<ITranslationSuggestion> Translations
        {
            get
            {
                // The running index counts over the whole map, not the current page, so a
                // suggestion's number is its map position.
                int i = 0;
                foreach (var entry in mEdited.Entries) {
                    var sourceSegment = entry.SourceTokenizedString;
                    var targetSegment = entry.TargetTokenizedString;
                    yield return new LingoTranslationMemoryInterfaceKit.TranslationSuggestion(sourceSegment, targetSegment, i++);
                }
            }
        }

        #endregion
    }
}
