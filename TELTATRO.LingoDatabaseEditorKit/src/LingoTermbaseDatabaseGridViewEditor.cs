/*
 * Shows a termbase as a grid in which each row is one termEntry, with the entry's first two
 * langSets each filling a Language and Terms column pair and any further languages summarised
 * under Other Terms. LoadNode fills the cells and keeps helper data in cell Tags: the language
 * code on each Language cell and the langSet node on each Terms cell. GetRowColumn and
 * SetRowColumn then read and write through those Tags rather than searching the entry again.
 * Editing goes through AddTermDialog on a deep copy of the entry, and changes are written back as
 * one named operation of column sets. The rows come from the Termbase property's database wrapper,
 * so Termbase must be assigned before that wrapper is created.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.GridViewEditorKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlEditorKit;
using TELTATRO.LingoTermbaseKit;

namespace TELTATRO.LingoDatabaseEditorKit
{
    public class LingoTermbaseDatabaseGridViewEditor : LingoDatabaseGridViewEditor
    {
        /// <summary>
        /// Source of the database wrapper and the dialog's destination termbase;
        /// CreateDatabaseWrapper throws ApplicationException while it is null.
        /// </summary>
        public ITermbase Termbase { get; set; }

        /// <summary>
        /// In update mode the command is enabled when a row is selected or the command carries a
        /// row index. When it runs, cc.Value, a display index, takes precedence over the first
        /// selected row, and the index is converted to a source index before the node is fetched.
        /// </summary>
        protected override bool OnEditPropertiesCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = this.GridView.SelectedRows.Count > 0 || cc.Value != null;
                return true;
            }

            int index = (int)(cc.Value ?? this.GridView.SelectedRows[0].Index);
            index = this.GridView.DisplayIndex2SrcIndex(index);
            XmlNode node = GetNodeAt(index) as XmlNode;

            using (AddTermDialog dlg = new AddTermDialog())
            {
                dlg.TermbaseAdminController = this.RootEditor.TermbaseAdminController;
                // The dialog edits a deep clone, so cancelling leaves the stored node untouched,
                // and the comparison below can still see the old XML.
                dlg.EntryNode = node.CloneNode(true);
                dlg.DestinationTermbase = Termbase;
                dlg.ReferenceDocument = DatabaseDocument;
                DialogResult result = dlg.Run(this);
                if (result == DialogResult.Cancel)
                    return true;
                // An unchanged InnerXml counts as no edit, and returning here means no operation
                // is started.
                if (dlg.EntryNode.InnerXml.Equals(node.InnerXml))
                    return true;
                // update the datetime attribute
                dlg.EntryNode.SetTbxEditDate(DateTime.Now);
                // update underlying database
                Operation op = StartOperation("Term");
                // Language sets come first because SetRowColumn, for a Terms cell with no langSet
                // in its Tag, takes the language code from the matching Language cell's Tag.
                GridView.RunSetOperation(index, "Language1", dlg.Language1);
                GridView.RunSetOperation(index, "Language2", dlg.Language2);
                // EntryContents replaces the whole entry's InnerXml before the Terms columns, so
                // Undo, run backwards, puts the entry's own XML back last; the Terms columns then
                // only show their terms (their Tags hold the replaced langSets).
                GridView.RunSetOperation(index, "EntryContents", dlg.EntryNode.InnerXml);
                // Joins the InnerXml of every langSet whose xml:lang equals Language1; with no
                // match the column is set to an empty string.
                string terms = string.Empty;
                XmlNodeList list = dlg.EntryNode.LookupDescendantsWithAttribute("langSet", "xml:lang", dlg.Language1);
                if (list != null)
                {
                    foreach (XmlNode child in list)
                        terms += child.InnerXml;
                }
                GridView.RunSetOperation(index, "Terms_1", terms);
                terms = string.Empty;
                list = dlg.EntryNode.LookupDescendantsWithAttribute("langSet", "xml:lang", dlg.Language2);
                if (list != null)
                {
                    foreach (XmlNode child in list)
                        terms += child.InnerXml;
                }
                GridView.RunSetOperation(index, "Terms_2", terms);
                // complete the operation
                op.Run();
            }

            return true;
        }

        /// <summary>
        /// Always enabled; closing this view closes its parent editor when there is one.
        /// </summary>
        protected override bool OnFileCloseCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                return true;
            }

            if (ParentEditor != null)
                ParentEditor.Close();

            return true;
        }

        public override string RegistryRoot
        {
            get { return "LingoTermbaseDatabaseGridViewEditor"; }
        }

        public override bool UseRowNodes
        {
            get { return true; }
        }

        public override string TypeLabel
        {
            get { return "Termbase View"; }
        }

        /// <summary>
        /// Entries sit under the document's body descendant; with no database document the base
        /// root is used.
        /// </summary>
        public override XmlNode RootDataElement
        {
            get
            {
                if (DatabaseDocument == null)
                    return base.RootDataElement;
                return DatabaseDocument.DocumentElement.LookupDecendant("body");
            }
        }

        /// <summary>
        /// Rows can be deleted but are only marked as deleted, and pasting is off.
        /// </summary>
        public LingoTermbaseDatabaseGridViewEditor()
        {
            HideExtension = true;
            CanPaste = false;
            CanDelete = true;
            MarkDeleted = true;
        }

        protected override void Dispose(bool disposing)
        {            
            base.Dispose(disposing);
        }

        public override bool IsChildNodeAttribute(XmlNode root, string attribute)
        {
            return base.IsChildNodeAttribute(root, attribute);
        }

        public override void Init()
        {
            base.Init();
        }

        protected override void PostInitCapabilities()
        {
            base.PostInitCapabilities();
        }

        /// <summary>
        /// Column names are the attribute keys the other methods test. Prefixes matter because they
        /// use StartsWith, and SetRowColumn maps Terms_1 to Language1 by replacing Terms_ with
        /// Language.
        /// </summary>
        protected override void LoadColumns(GridViewPaneView view)
        {
            DataGridViewColumn col = view.AddStandardIntColumn("SortOrder", "Sort Order", true);
            col.Visible = false;
            DataGridViewTextBoxColumn lang1Col = view.AddStandardTextColumn("Language1", "Language 1", true);
            view.SetSearchable(lang1Col, true);
            DataGridViewTextBoxColumn terms1Col = view.AddStandardTextColumn("Terms_1", "Terms 1", true);
            view.SetSearchable(terms1Col, true);
            DataGridViewTextBoxColumn lang2Col = view.AddStandardTextColumn("Language2", "Language 2", true);
            view.SetSearchable(lang2Col, true);
            DataGridViewTextBoxColumn terms2Col = view.AddStandardTextColumn("Terms_2", "Terms 2", true);
            view.SetSearchable(terms2Col, true);
            DataGridViewTextBoxColumn contentsCol = view.AddStandardTextColumn("EntryContents", "Other Terms", true);
            view.SetSearchable(contentsCol, true);
            view.AddFillerColumn();
        }

        protected override void LoadNode(XmlNode node, DataGridViewRow row)
        {
            // Stores Rows.Count - 1 as the hidden sort order; with three rows present it is 2.
            row.Cells["SortOrder"].Value = Rows.Count - 1;
            XmlNodeList list = node.LookupDescendantsWithAttribute("langSet", "xml:lang", null);
            XmlNode langset0 = null;
            XmlNode langset1 = null;
            XmlLanguage lang0 = null, lang1 = null;
            // Only the first two langSets in the list get their own columns, in list order.
            if (list.Count > 0)
            {
                langset0 = list[0];
                lang0 = langset0.GetTbxLanguage();
                row.Cells["Language1"].Value = lang0.Language;
                // The Value shows the language name while the Tag keeps the code, which is what
                // GetRowColumn returns for Language columns.
                row.Cells["Language1"].Tag = lang0.Code;
                row.Cells["Terms_1"].Value = langset0.GetTbxTermList();
                // The langSet node itself is kept so later Terms reads and writes work on its
                // InnerXml directly.
                row.Cells["Terms_1"].Tag = langset0;
                if (list.Count > 1)
                {
                    langset1 = list[1];
                    lang1 = langset1.GetTbxLanguage();
                    row.Cells["Language2"].Value = lang1.Language;
                    row.Cells["Language2"].Tag = lang1.Code;
                    row.Cells["Terms_2"].Value = langset1.GetTbxTermList();
                    row.Cells["Terms_2"].Tag = langset1;
                    // The summary is filled only when a third langSet exists, so at load
                    // EntryContents stays unset for entries with one or two languages, unlike
                    // GetDisplayColumn, which always computes it.
                    if (list.Count > 2)
                    {
                        row.Cells["EntryContents"].Value = node.ToTbxTermEntrySummary(new XmlLanguage[] { lang0, lang1 });
                    }
                }
            }
        }

        /// <summary>
        /// The termbase file is a database read through Termbase; the document only names it.
        /// </summary>
        protected override void Open1(IUrl url)
        {
            Document = new XmlDocument();
            Document.LoadXml("<Termbase/>");
            // The placeholder root records the URL in its href attribute.
            Document.DocumentElement.SetAttribute("href", url.ToString());
        }

        protected override IDatabaseWrapper CreateDatabaseWrapper()
        {
            // Throwing here means Termbase has to be assigned before the editor creates its
            // database wrapper.
            if (this.Termbase == null)
                throw new ApplicationException();
            return this.Termbase.DatabaseWrapper;
        }

        public override Object GetColumn(XmlNode root, string attribute)
        {
            // EntryContents reads give the whole entry's raw InnerXml, including the two languages
            // shown in their own columns, not the summary.
            if (attribute == "EntryContents")
                return root.InnerXml;
            return base.GetColumn(root, attribute);
        }

        protected override Object GetRowColumn(int index, string attribute, PropertyPath rootpath)
        {
            // index is a source index, but cell lookup needs the display index. Terms reads return
            // the cached langSet's InnerXml, or null when the row has none; Language reads return
            // the code, not the shown name.
            int displayIndex = GridView.SourceIndex2DisplayIndex(index);
            if (attribute.StartsWith("Terms"))
            {
                XmlNode node = GridView[attribute, displayIndex].Tag as XmlNode;
                if (node == null)
                    return null;
                return node.InnerXml;
            }
            if (attribute.StartsWith("Language"))
                return GridView[attribute, displayIndex].Tag;
            return base.GetRowColumn(index, attribute, rootpath);
        }

        protected override Object SetRowColumn(int index, string attribute, PropertyPath rootpath, Object value)
        {
            // Returns the text to display: the term list for Terms, the language name for
            // Language, or null for an unknown code.
            int displayIndex = GridView.SourceIndex2DisplayIndex(index);
            if (attribute.StartsWith("Terms"))
            {
                XmlNode node = GridView[attribute, displayIndex].Tag as XmlNode;
                if (node == null)
                {
                    // With no langSet cached yet, the code comes from the paired Language cell, so
                    // Terms_2 reads Language2. A langSet with that xml:lang is then acquired on
                    // the row's entry node and cached in the Tag.
                    string lang = GridView[attribute.Replace("Terms_", "Language"), displayIndex].Tag as string;
                    GridView[attribute, displayIndex].Tag = node = (GetNodeAt(index) as XmlNode).AquireChildWithAttribute("langSet", "xml:lang", lang);
                }
                node.InnerXml = value as string;
                return node.GetTbxTermList();
            }
            if (attribute.StartsWith("Language"))
            {
                string code = value as string;
                XmlLanguage xl = XmlLanguageManager.Shared[code];
                // An unknown code is kept as given in both Tag and Value, with null becoming an
                // empty string. A known code keeps the code in the Tag and shows the language
                // name.
                if (xl == null)
                {
                    GridView[attribute, displayIndex].Tag = code ?? string.Empty;
                    GridView[attribute, displayIndex].Value = code ?? string.Empty;
                    return null;
                }
                
                GridView[attribute, displayIndex].Tag = code;
                GridView[attribute, displayIndex].Value = xl.Language;
                return xl.Language;
            }
            if (attribute == "EntryContents")
            {
                XmlNode node = GetNodeAt(index) as XmlNode;
                node.InnerXml = value as string;
                // The summary excludes the two languages already shown in their own columns, as the
                // entry's XML has them: on Undo the Language cells are put back only afterwards.
                return GetDisplayColumn(node, attribute);
            }
            return base.SetRowColumn(index, attribute, rootpath, value);
        }

        /// <summary>
        /// Rebuilds display text from the XML by the same first-two-langSets rule as LoadNode; a
        /// missing langSet yields an empty string.
        /// </summary>
        public override object GetDisplayColumn(XmlNode root, string attribute)
        {
            XmlNodeList list = root.LookupDescendantsWithAttribute("langSet", "xml:lang", null);
            XmlLanguage lang0 = null;
            XmlLanguage lang1 = null;
            if (list.Count > 0)
                lang0 = list[0].GetTbxLanguage();
            if (list.Count > 1)
                lang1 = list[1].GetTbxLanguage();

            if (attribute == "Language1")
            {
                if (lang0 != null)
                    return lang0.Language;
                return string.Empty;
            }
            if (attribute == "Language2")
            {
                if (lang1 != null)
                    return lang1.Language;
                return string.Empty;
            }
            if (attribute == "Terms_1")
            {
                if (list.Count > 0)
                    return list[0].GetTbxTermList();
                return string.Empty;
            }
            if (attribute == "Terms_2")
            {
                if (list.Count > 1)
                    return list[1].GetTbxTermList();
                return string.Empty;
            }
            if (attribute == "EntryContents")
                return root.ToTbxTermEntrySummary(new XmlLanguage[] { lang0, lang1 });

            return base.GetDisplayColumn(root, attribute);
        }

        public override string CreateNewItemSource()
        {
            // Source and target languages come from the registry, falling back to en and ja.
            string lang0 = Registry.Shared.GetString("DefaultLanguages/SourceLanguage", "en");
            string lang1 = Registry.Shared.GetString("DefaultLanguages/TargetLanguage", "ja");
            string tmplt = ("<termEntry id=\"neweid{0}\"><langSet xml:lang=\"{1}\"><tig id=\"newtid{2}\"><term/></tig></langSet>"
                + "<langSet xml:lang=\"{3}\"><tig id=\"newtid{4}\"><term/></tig></langSet></termEntry>");
            // The counters are shared statics incremented before use, and the arguments are
            // evaluated left to right. For example, with NewConceptsAdded at 4 and NewTermsAdded
            // at 9, the ids are neweid5, newtid10 and newtid11.
            return string.Format(tmplt, ++EditTermbaseConceptDialog.NewConceptsAdded, lang0, ++EditLanguageSetDialog.NewTermsAdded, lang1,
                ++EditLanguageSetDialog.NewTermsAdded);
        }

        protected override GridViewPaneView CreateGridView()
        {
            return new LingoTermbaseDatabaseGridViewPaneView();
        }
    }
}
