/*
 * Opens a translation memory database as an editable grid of TMX translation units. The grid is
 * shown as two row-aligned tables: source language and text in one, target language and
 * translation in the other. Opening stores only a small document carrying the URL. The database
 * wrapper comes from a TranslationMemoryController, and rows arrive through AddRow, which fills
 * both tables through LoadNode. Edits pass through SetRowColumn, which writes the change into the
 * unit's XML, using FetchRelevantNode to choose the tuv, and returns the value to display.
 * InsertTranslation groups source and target updates into one undoable operation.
 */
using System;
using System.IO;
using System.Data;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;

using TELTATRO;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;
using TELTATRO.AppKit;
using TELTATRO.ControlsKit;
using TELTATRO.GridViewEditorKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoControlsKit;
using TELTATRO.LingoProjectKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;

namespace TELTATRO.LingoEditorKit
{
    public class LingoTranslationMemoryDatabaseEditor : LingoDatabaseEditor
    {
        #region Properties

        public override string TypeLabel
        {
            get 
            { 
                return "Translation Memory Editor";
            }
        }

        public override string RegistryRoot
        {
            get
            {
                return "LingoTranslationMemoryDatabaseEditor";
            }
        }

        /// <summary>
        /// Before a database document exists, this defers to the base; after that, rows live under
        /// the document element's body child, as in TMX.
        /// </summary>
        public override XmlNode RootDataElement
        {
            get 
            {
                if (DatabaseDocument == null)
                    return base.RootDataElement; 

                return XmlNodeWrapper.LookupChild(DatabaseDocument.DocumentElement, "body");
            }
        }

        /// <summary>The program's image manager, which gives the editor its tab image.</summary>
        ExternalImageManager ExternalImageManager
        {
            get
            {
                return ApplicationResources.Shared.ExternalImageManager;
            }
        }

        #endregion // Properties
        #region Lifecycle

        public LingoTranslationMemoryDatabaseEditor() : base()
        {
            // Leaves HideExtension off and enables the info bar, whose text InitInfoBar supplies.
            HideExtension = false;

            EnableInfoBar = true;
            HelpSystemCSHID = "Translation_Memory_Editor";
        }

        protected override void Dispose(bool disposing) 
        { 
            base.Dispose(disposing); 
		}

		#region Init
        // The Init method is called just after the Editor has been instantiated
		public override void Init()
		{
			base.Init();
		}
        #endregion

        #endregion
        #region Editor Overrides

        protected override void InitInfoBar()
        {
            InfoBar.InfoText = "This editor is used to work with a translation memory (TM) database in various ways. You can add, edit, or delete segments in the database. You can also import or export segments via Translation Memory eXchange (TMX) files.";
        }

        #region PostInitCapabilities
        protected override void PostInitCapabilities()
        {
            base.PostInitCapabilities();

            // Runs after the base sets its defaults, so only plain Save remains on and Save As and
            // Save To are switched off.
            CanSaveAs = false;
            CanSaveTo = false;
            CanSave = true;
        }
        #endregion

        #region Create Database Wrapper
        protected override IDatabaseWrapper CreateDatabaseWrapper()
        {
            // A null controller, or one without a wrapper, becomes an exception naming the URL, so
            // this method never returns a null wrapper.
            TranslationMemoryController tmc = TranslationMemoryController.Create(CurrentUrl);
            if (tmc == null || tmc.DatabaseWrapper == null)
                throw new ApplicationException(string.Format("Failed to connect to the Translation Memory {0}", CurrentUrl));
            return tmc.DatabaseWrapper;
        }
        #endregion

        #region Open1
        protected override void Open1(IUrl url)
        {
            Document = new XmlDocument();
            // The URL is escaped with SecurityElement.Escape so quotes or angle brackets cannot
            // break the href attribute.
            Document.InnerXml = string.Format("<TranslationMemory href=\"{0}\"/>", System.Security.SecurityElement.Escape(url.ToString()));
        }
		#endregion // Open1

		public override bool Opens(string openAs)
        {
			// Claims the lidb open-as key; any other key falls through to the base.
			if (openAs == "lidb")
				return true;
			return base.Opens(openAs);
        }

		#endregion
        #region Document and Window Management
        #region ToolStripItems
        protected override void BuildStandardToolStripItems(ToolStrip strip)
        {
            base.BuildStandardToolStripItems(strip);

            Command.AddSeparatorTo(strip);
            (new ToolsImportTMXCommand()).AddTo(this, strip);
            (new ToolsExportTMXCommand()).AddTo(this, strip);
        }

        /// <summary>
        /// The context menu holds only these three commands; the base menu is not built here.
        /// </summary>
        protected override void BuildContextMenu(ToolStrip strip)
        {
            (new EditCopySourceCommand()).AddTo(this, strip);
            (new EditRetrieveTagCommand()).AddTo(this, strip);
            (new ToolsUploadTermbaseTermCommand()).AddTo(this, strip);
        }

        #endregion
        protected override void OnOpened()
        {
            base.OnOpened();

            // Set after base.OnOpened; both the tab image and the type image come from the image
            // manager, keyed by the extension that ToExtension gives with lidb passed in.
            SmallImage = SmallTypeImage = ExternalImageManager.GetSmallImageForExtension(CurrentUrl.ToExtension("lidb"));
        }

		protected override bool OnFilePropertiesCommand(CommandContext cc)
        {
            return base.OnFilePropertiesCommand(cc);
        }

        protected override bool OnFileReloadCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                return true;
            }

            // Reload re-runs the search only once a database wrapper exists, yet reports the
            // command as handled either way.
            if (this.DatabaseWrapper != null)
				SearchAndLoad();
            return true;
        }


        #endregion
        #region Content Management

        // Called from LingoDatabaseEditor to put data into the GridView
        public override void AddRow(XmlNode node)
        {
            // Both tables' DisableOperations and InSetSelection counters are raised while the row
            // is built and lowered in the finally block, so they return to their earlier values
            // even if loading throws.
            ++SourceSegmentTable.DisableOperations;
            ++TargetSegmentTable.DisableOperations;
            ++SourceSegmentTable.InSetSelection;
            ++TargetSegmentTable.InSetSelection;

            try
            {
                System.Windows.Forms.DataGridViewRow displayRow = SpawnNewRow();
                displayRow.HeaderCell = new CustomDataGridViewRowHeaderCell();
                displayRow.Tag = node;

                // Store the node on the row.
                displayRow.Cells["SourceNode"].Value = node;

                Rows.Add(node);

                LoadNode(node, displayRow);

                // When the first row arrives, the source selection is cleared and the empty note
                // is reset, because the grid now has content.
                if (displayRow.Index == 0)
                {
                    SourceSegmentTable.ClearSelection();
                    ResetEmptyNote();
                }
            }
            finally
            {
                --SourceSegmentTable.DisableOperations;
                --TargetSegmentTable.DisableOperations;
                --SourceSegmentTable.InSetSelection;
                --TargetSegmentTable.InSetSelection;
            }
        }

        // For a given row and node, check for number of tuvs, fill in language and
        // translation text for node. If only one tuv - add one
        // also fill in tag info
        protected override void LoadNode(XmlNode node, System.Windows.Forms.DataGridViewRow row)
        {
            // A unit with no tuv variants leaves both side tables untouched.
            TranslationUnit tunit = new TranslationUnit(node);
            if (tunit.Count == 0)
                return;

            // The side tables can lag behind the display row, so rows are spawned until the index
            // exists; for display row 3 with 2 source rows, two rows are spawned, bringing the
            // count to 4.
            while (row.Index >= SourceSegmentTable.RowCount)
                SpawnNewRow(SourceSegmentTable);

            DataGridViewRow srcRow = SourceSegmentTable.Rows[row.Index];

            while (row.Index >= TargetSegmentTable.RowCount)
                SpawnNewRow(TargetSegmentTable);

            DataGridViewRow tgtRow = TargetSegmentTable.Rows[row.Index];

            srcRow.Cells["SourceLanguage"].Value = XmlLanguageManager.Shared.GetName(tunit[0].Language);
            srcRow.Cells["SourceLanguage"].Tag = tunit[0].Root;
            srcRow.Cells["Source"].Value = tunit[0].TokenizedString.DisplayString;
            srcRow.Cells["Source"].Tag = tunit[0].TokenizedString;    // record tag info
            // Copies whatever tag the target row carries onto the source row; SetRowColumn later
            // reads that tag as the node that receives srclang.
            srcRow.Tag = tgtRow.Tag;

            // A unit with only one variant gets an empty one added, so tunit[1] exists below and
            // the target side has something to display.
            if (tunit.Count == 1)
            {
                TranslationUnitVariant t = new TranslationUnitVariant();
                tunit.Add(t);
            }

            tgtRow.Cells["TargetLanguage"].Value = XmlLanguageManager.Shared.GetName(tunit[1].Language);
            tgtRow.Cells["TargetLanguage"].Tag = tunit[1].Root;
            tgtRow.Cells["Translation"].Value = tunit[1].TokenizedString.DisplayString;
            tgtRow.Cells["Translation"].Tag = tunit[1].TokenizedString;    // record tag info
        }

        /// <summary>
        /// Removes the same index from both tables to keep them aligned; once the source table is
        /// empty, a no-results note is shown.
        /// </summary>
        public override void RemoveRow(int displayIndex)
        {
            SourceSegmentTable.Rows.RemoveAt(displayIndex);
            TargetSegmentTable.Rows.RemoveAt(displayIndex);
            if (SourceSegmentTable.Rows.Count == 0)
                SetEmptyNote("(no results found)");
        }

        protected override object SetRowColumn(int index, string attribute, PropertyPath rootpath, object value)
        {
            // Maps the display index to the source index used by GetNodeAt; the table cells
            // themselves are still addressed by the display index.
            int realIndex = SourceSegmentTable.DisplayIndex2SrcIndex(index);

            // Language edits write the given value to xml:lang on the tuv root held in the
            // language cell's tag, then return the language manager's Language for that entry as
            // the value to display.
            if (attribute == "SourceLanguage")
            {
                XmlNode node = SourceSegmentTable[attribute, index].Tag as XmlNode;
                string language = value as string;
                XmlNodeWrapper.SetAttributeString(node, "xml:lang", language);

                string codeLanguage = XmlLanguageManager.Shared[language].Language;

                // need to set the original data on the SourceDocument, because that is the displayed document
                SourceSegmentTable.SetPath(new PropertyPath("row", index, "attribute", attribute), codeLanguage);
                // The source row's tag node also gets srclang, so the unit's declared source
                // language follows its source tuv.
                node = SourceSegmentTable.Rows[index].Tag as XmlNode;

                // update srclang as well, because the TM Server will be looking for that
                XmlNodeWrapper.SetAttributeString(node, "srclang", language);

                return codeLanguage;
            }
            else if (attribute == "TargetLanguage")
            {
                XmlNode node = TargetSegmentTable[attribute, index].Tag as XmlNode;
                string language = value as string;
                XmlNodeWrapper.SetAttributeString(node, "xml:lang", language);
                return XmlLanguageManager.Shared[language].Language;
            }
            else if (attribute == "Source")
            {
                // Accepts either a tokenized string or plain text; plain text is wrapped in a new
                // TokenizedString.
                ITokenizedString tstr = value as ITokenizedString;
                if (tstr == null)
                    tstr = new TokenizedString(value as string);

                SourceSegmentTable[attribute, index].Tag = tstr;
                // The unit's XML receives the TMX form of the string, while the grid shows its
                // display form.
                XmlNode node = GetNodeAt(realIndex) as XmlNode;
                node = FetchRelevantNode(node, attribute);
                node.InnerXml = tstr.TmxString;

                // need to set the original data on the SourceDocument, because that is the displayed document
                SourceSegmentTable.SetPath(new PropertyPath("row", index, "attribute", attribute), tstr.DisplayString);

                return tstr.DisplayString;
            }
            else if (attribute == "Translation")
            {
                ITokenizedString tstr = value as ITokenizedString;
                if (tstr == null)
                    tstr = new TokenizedString(value as string);
                TargetSegmentTable[attribute, index].Tag = tstr;

                XmlNode node = GetNodeAt(realIndex) as XmlNode;
                node = FetchRelevantNode(node, attribute);
                // With a single tuv the seg lookup can return null; the XML write is then skipped,
                // though the cell tag has already changed.
                if (node != null)
                    node.InnerXml = tstr.TmxString;

                return tstr.DisplayString;
            }
            else
            {
                return base.SetRowColumn(index, attribute, rootpath, value);
            }
        }

        public override object GetColumn(XmlNode root, string attribute)
        {
            // Source and Translation are read as the inner XML of the matching seg, which is the
            // stored TMX markup and not the display text.
            if (attribute == "Source" || attribute == "Translation")
            {
                XmlNode node = FetchRelevantNode(root, attribute);
                return node.InnerXml;
            }
            else
                return base.GetColumn(root, attribute);
        }

		/// <summary>
		/// Chooses between the first two tuvs by comparing the first tuv's xml:lang with the unit's
		/// srclang. Source wants the tuv in srclang, and every other column wants the other tuv.
		/// For example, with srclang en and tuvs de then en, the first language differs, so Source
		/// moves to tuvs[1] and Translation stays on tuvs[0]. With one tuv, the first is returned
		/// for every column. The second tuv's seg comes from AquireChild, the first tuv's from
		/// LookupChild.
		/// </summary>
		private XmlNode FetchRelevantNode(XmlNode tunode, string attribute)
		{
			string srclang = XmlNodeWrapper.GetAttributeString(tunode, "srclang", null);
			XmlNodeList tuvs = XmlNodeWrapper.LookupChildren(tunode, "tuv");

			XmlNode desiredtuv = tuvs[0];
			string language = XmlNodeWrapper.GetAttributeString(desiredtuv, "xml:lang", null);
			XmlNode desiredseg = XmlNodeWrapper.LookupChild(desiredtuv, "seg");
			if (tuvs.Count > 1 && (attribute != "Source") == (srclang == language))
			{
				// If we have more than one it could the array is backwards
				desiredtuv = tuvs[1];
				desiredseg = XmlNodeWrapper.AquireChild(desiredtuv, "seg");
			}
			return desiredseg;
		}

        #endregion
        #region Editing
        /// <summary>
        /// we do a set on the gridview here for purposes of undo.
        /// </summary>
        public override Dictionary<int, SegmentStatus> InsertTranslation(bool propagate)
        {
            // The status table is returned empty on every path in this method.
            Dictionary<int, SegmentStatus> table = new Dictionary<int, SegmentStatus>();

            // Acts only when exactly one row is selected in each table and both selections sit on
            // the same index; otherwise nothing changes.
            if (this.SourceSegmentTable.SelectedRows.Count != 1 ||
                this.TargetSegmentTable.SelectedRows.Count != 1)
                return table;

            DataGridViewRow sourceRow = this.SourceSegmentTable.SelectedRows[0];
            DataGridViewRow targetRow = this.TargetSegmentTable.SelectedRows[0];

            // these rows must match.
            if (sourceRow.Index != targetRow.Index)
                return table;

            ITokenizedString oldSource = (ITokenizedString)sourceRow.Cells["Source"].Tag;
            ITokenizedString oldTarget = (ITokenizedString)targetRow.Cells["Translation"].Tag;

            // put the transaction into the undo buffer.
            Operation op = StartOperation("Translation");

            // A side is written only when the pending value is non-null and differs from the
            // cell's current tag; an equal value leaves the cell alone.
            if (oldSource == null || !oldSource.Equals(Original))
            {
                if (Original != null)
                    SourceSegmentTable.RunSetOperation(sourceRow.Index, "Source", Original);
            }
            if (oldTarget == null || !oldTarget.Equals(NewTranslation))
            {
                if (NewTranslation != null)
                    TargetSegmentTable.RunSetOperation(targetRow.Index, "Translation", NewTranslation);
            }

            // The set operations issued since StartOperation are run here as the one Translation
            // operation.
            op.Run();

            return table;
        }

        public override string CreateNewItemSource()
        {
            // Registry values are read first, with the editor's SourceLanguage and TargetLanguage
            // passed as the fallbacks.
            string srcLanguage = Registry.Shared.GetString("DefaultLanguages/SourceLanguage", SourceLanguage);
            string tgtLanguage = Registry.Shared.GetString("DefaultLanguages/TargetLanguage", TargetLanguage);
            // The new unit puts the source tuv first, matching srclang, which is the order
            // FetchRelevantNode and LoadNode treat as source then target.
            return string.Format("<tu srclang=\"{0}\"><tuv xml:lang=\"{0}\"><seg>New Source</seg></tuv><tuv xml:lang=\"{1}\"><seg>New Target</seg></tuv></tu>", srcLanguage, tgtLanguage);
        }

#endregion
        protected override void OnSaved()
        {
            base.OnSaved();

            // If the grid still shows its empty note after saving, focus returns to the grid.
            if (HasEmptyNote)
                GridView.Select();
        }
    }
}
