/*
 * Translates a page by pairing the segment nodes of the project's source file with the matching
 * nodes of the opened target file. LoadData reads the source document, and LoadNodes computes the
 * SegmentDatum pairs once from Xpath and NamespaceManager, then fills one page of source and
 * target rows. Each row's entry in Rows is the XPath of its source node. GetNodeAt and
 * TargetNodeFor resolve that path to the current target node, so SetRowColumn can write status and
 * tagged text straight into the target document. Target text is tokenized with tag numbers taken
 * from the source's elements, so markup lines up between the two boxes. Translations yields every
 * complete pair as a suggestion.
 */
namespace TELTATRO.LingoEditorKit
{
    using System;

    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;


    using System.Drawing.Design;
    using System.Windows.Forms;
    using System.Windows.Forms.Design;
    using System.Xml;

    using TELTATRO.AppKit;
    using TELTATRO.CoreKit;
    using TELTATRO.LingoProjectKit;
    using TELTATRO.LingoTranslationMemoryInterfaceKit;

    using TELTATRO.XmlKit;


    using TELTATRO.TextUtilitiesKit;
    using TELTATRO.XmlTextApi;


    public class LingoPageLayoutEditor : LingoEditor
    {
        /// <summary>
        /// Built lazily on first use and then kept; nothing here resets it when LoadData replaces
        /// the source document.
        /// </summary>
        private XmlNamespaceManager mNamespaceManager;

        public XmlDocument SourceDocument
        {
            get;
            protected set;
        }

        protected virtual XmlNamespaceManager NamespaceManager
        {
            get
            {
                if (mNamespaceManager != null)
                {
                    return mNamespaceManager;
                }
                else if (SourceDocument == null && Document == null)
                {
                    return null;
                }
                // The source root is preferred; the target root is used when no source was loaded
                // or the source file was absent and left the document empty.
                XmlNode root = SourceDocument == null || SourceDocument.DocumentElement == null ? Document.DocumentElement : SourceDocument.DocumentElement;
                var source_wrapper = new XmlNodeWrapper(root);
                mNamespaceManager = source_wrapper.NamespaceManager;
                // These prefixes are the ones used in Xpath.
                mNamespaceManager.AddNamespace("xhtml", XmlDocumentWrapper.XhtmlURI);
                mNamespaceManager.AddNamespace("MadCap", XmlDocumentWrapper.MadCapURI);
                return mNamespaceManager;
            }
        }

        /// <summary>
        /// The cached segment pairs for the whole file; null means they have not been computed yet.
        /// </summary>
        protected IList<LingoTranslationMemoryInterfaceKit.SegmentDatum> FoundSegmentData { get; set; }

        protected virtual string Xpath
        {
            get
            {
                // Selects segment elements, plus the alt and title attributes of images and of
                // elements with an href, so that those texts become rows of their own.
                return "descendant::MadCap:segment | descendant::xhtml:img/@alt | descendant::xhtml:img/@title | descendant::*[@href]/@alt | descendant::*[@href]/@title";
            }
        }

        public override IEnumerable<ITranslationSuggestion> Translations
        {
            get
            {
                XmlElement target_root = this.Document.DocumentElement;

                // The pairs are computed here on first use if LoadNodes has not done so already.
                if (this.FoundSegmentData == null)
                {
                    XmlElement source_root = this.SourceDocument.DocumentElement;
                    target_root = this.Document.DocumentElement;
                    this.FoundSegmentData = SegmentDatum.GetSegmentData(this.Xpath, this.NamespaceManager, source_root, target_root).ToList();
                }
                // The suggestion number counts only the pairs yielded: with three pairs where the
                // second lacks a target, the numbers are 0 and 1.
                int count = 0;
                foreach (var dat in this.FoundSegmentData)
                {
                    var source = dat.SourceNode;
                    var target = dat.TargetNode;
                    if (source != null && target != null)
                    {
                        ITokenizedString tokenized_source = TokenizedString.CreateFromTagged(source.InnerXml);
                        ITokenizedString tokenized_target = this.TokenizeTarget(source, target, tokenized_source);
                        yield return new TranslationSuggestion(tokenized_source, tokenized_target, count++);
                    }
                }
            }
        }

        public LingoPageLayoutEditor(LingoProject p)
            : base(p)
        {
        }

        /// <summary>
        /// Loads the source version of the currently-opened file and then its segments.
        /// </summary>
        protected override void LoadData()
        {
            if (this.CurrentUrl == null)
                return;
            // The project maps the opened target file to its source file.
            IUrl src_url = this.Project.GetSourceUrl(this.CurrentUrl);

            // The source document is always replaced; when the source file is absent it stays
            // empty, with no document element. Its white space is kept, as the target's is, so a
            // segment not translated yet holds its source's text.
            this.SourceDocument = new XmlDocument { PreserveWhitespace = true };
            if (src_url.DoesFileExist())
            {
                XmlDocumentWrapper.Load(this.SourceDocument, src_url);
            }
            // Segment data found already is found again in the new source document (and the target as edited), with no second warning.
            this.mSourceSegments = null;
            if (this.FoundSegmentData != null)
            {
                this.FoundSegmentData = SegmentDatum.GetSegmentData(this.Xpath, this.NamespaceManager, this.SourceDocument.DocumentElement, this.Document.DocumentElement).ToList();
            }

            this.LoadNodes();
        }

        protected override void LoadNodes()
        {
            try
            {
                // Loading is raised for the whole refill, and the finally block lowers it together
                // with the table counters.
                this.Loading++;
                // Rows and both grids are emptied together so that row indices stay in step.
                this.Rows.Clear();
                this.SourceSegmentTable.Rows.Clear();
                this.TargetSegmentTable.Rows.Clear();

                this.SourceSegmentTable.DisableOperations++;
                this.TargetSegmentTable.DisableOperations++;
                this.SourceSegmentTable.InSetSelection++;
                this.TargetSegmentTable.InSetSelection++;

                var source_root = this.SourceDocument.DocumentElement;
                var target_root = this.Document.DocumentElement;

                IEnumerable<SegmentDatum> datum;
                bool warn = false;
                if (this.FoundSegmentData != null)
                {
                    datum = this.FoundSegmentData;
                }
                else
                {
                    // Segment data is computed once per editor and found again for each page (LoadData); only that
                    // first computation can raise the misalignment warning.
                    datum = this.FoundSegmentData = SegmentDatum.GetSegmentData(this.Xpath, this.NamespaceManager, source_root, target_root).ToList();
                    // IsMisaligned is read straight after the computation it describes.
                    warn = SegmentDatum.IsMisaligned;
                }
                if (warn)
                {
                    this.UA.ReportWarning(String.Format("The source and target versions of this file, {0}, have a different number of segments. Translations may not align when opened in the editor.", CurrentUrl.Name));
                }
                // Only one page is shown: with Offset 100 and RowsPerPage 50, pairs 100 to 149 are
                // taken, and pairs missing a node among them are skipped, so a page can show fewer
                // rows.
                foreach (var dat in datum.Skip(Offset).Take(RowsPerPage))
                {
                    var source = dat.SourceNode;
                    var target = dat.TargetNode;
                    if (source != null && target != null)
                    {

                        var source_row = this.SpawnNewRow(this.SourceSegmentTable);
                        var target_row = this.SpawnNewRow(this.TargetSegmentTable);
                        // The row stores the source XPath, not a node, because an edit replaces
                        // the target's nodes and the path is resolved again each time.
                        this.Rows.Add(dat.SourceXpath);

                        var tokenized_source = TokenizedString.CreateFromTagged(source.InnerXml);
                        // The cell shows trimmed text, while the Tag keeps the full tokenized
                        // string for tag checks when the row is edited.
                        source_row.Cells["Source"].Value = tokenized_source.DisplayString.TrimEnd();
                        source_row.Cells["Source"].Tag = tokenized_source;

                        var tokenized_target = this.TokenizeTarget(source, target, tokenized_source);
                        target_row.Cells["Translation"].Value = tokenized_target.DisplayString.TrimEnd();
                        target_row.Cells["Translation"].Tag = tokenized_target;

                        SegmentStatus target_status = LingoProjectKit.LingoFile.GetStatusForSegment(target, source);
                        // if there's a translation memory, then the segments may contain an empty target status.
                        if (target_status == SegmentStatus.Empty && this.TranslationMemory != null)
                        {
                            target_status = SegmentStatus.BaseTranslation;
                        }

                        // Value holds the status's representation and Tag holds the raw status.
                        target_row.Cells["SegmentStatus"].Value = GetStatusRepresentation(target_status);
                        target_row.Cells["SegmentStatus"].Tag = target_status;

                        PaneView.HighlightRowStatus(target_row.Index, target_status);
                    }
                }

                // Suggestions are cached once the whole page's rows exist.
                CacheSuggestions();
            }
            finally
            {
                this.SourceSegmentTable.DisableOperations--;
                this.TargetSegmentTable.DisableOperations--;
                this.SourceSegmentTable.InSetSelection--;
                this.TargetSegmentTable.InSetSelection--;
                this.Loading--;
            }
        }

        // A row is a segment node of the document, which no split or join in the grid makes or merges.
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

        protected override bool OnFileReloadCommand(CommandContext cc)
        {
            // Nothing is reloaded; the command is just reported as handled.
            return true;
        }

        protected override void SetSourceRowStatus(int rowIndex, SegmentStatus status)
        {
            // The row's path finds its node in the target: segments left out of the page for want
            // of a source or target node leave no gap in the rows.
            XmlNode target = (XmlNode)this.GetNodeAt(rowIndex);
            // The status is stored on the target node first, then the base class updates the row.
            LingoProjectKit.LingoFile.SetStatusForSegment(target, status);
            base.SetSourceRowStatus(rowIndex, status);
        }

        public override object GetNodeAt(int index)
        {
            // The stored XPath is evaluated against the source document, and the source node found
            // is mapped to its target node.
            string xpath = this.Rows[index] as string;
            return this.TargetNodeFor(this.SourceDocument.SelectSingleNode(xpath, NamespaceManager));
        }

        private HashSet<XmlNode> mSourceSegments;

        // The segment nodes of the source document loaded last.
        private HashSet<XmlNode> SourceSegments
        {
            get
            {
                // Built from the source document element; it relies on a source file having been
                // loaded.
                if (this.mSourceSegments == null)
                    this.mSourceSegments = new HashSet<XmlNode>(this.SourceDocument.DocumentElement.SelectNodes(this.Xpath, this.NamespaceManager).Cast<XmlNode>());
                return this.mSourceSegments;
            }
        }

        // The target node of a source node, also where a translation's marks moved its element.
        private XmlNode TargetNodeFor(XmlNode source)
        {
            return SegmentDatum.GetTargetNode(source, this.SourceSegments, this.Document, this.NamespaceManager);
        }

        // The target's tagged text with each element marked by the number of the source element it stands
        // for (numbers past the source's for the others), so that a mark means one element in both boxes.
        private ITokenizedString TokenizeTarget(XmlNode source, XmlNode target, ITokenizedString tokenized_source)
        {
            // GetElementPairs pairs source elements with target elements; the dictionary is
            // inverted so that it is keyed by target element.
            var pairs = SegmentDatum.GetElementPairs(source, target, this.SourceSegments).ToDictionary(p => p.Value, p => p.Key);
            var elements = source.SelectNodes("descendant::*").Cast<XmlNode>().ToList();
            // The IDs of the source's opening tags, in order, are matched by position to the
            // source's descendant elements.
            var numbers = ((TokenizedString)tokenized_source).Tags.Where(t => t.Type != TagType.Close).Cast<ISubTagToken>().Select(t => t.ID).ToList();
            // Unpaired target elements are numbered after the largest source ID, or from 1 when
            // the source has no tags.
            int next = numbers.DefaultIfEmpty(0).Max();
            // Example: the source has b and i numbered 1 and 2, and the target has i, b and an
            // unpaired u; the IDs become 2, 1 and 3.
            var ids = target.SelectNodes("descendant::*").Cast<XmlElement>().Select(e => pairs.ContainsKey(e) ? numbers[elements.IndexOf(pairs[e])] : ++next).ToList();
            return TokenizedString.CreateFromTagged(target.InnerXml, ids);
        }

        protected override object SetRowColumn(int index, string attribute, PropertyPath rootpath, object value)
        {
            // Grid cells are addressed by display index, while Rows and the document nodes are
            // addressed by the underlying index.
            int src_index = this.TargetSegmentTable.DisplayIndex2SrcIndex(index);
            string src_xpath = this.Rows[src_index] as string;
            XmlNode target = (XmlNode)this.GetNodeAt(src_index);
            if (attribute == "SegmentStatus")
            {
                SegmentStatus status = (SegmentStatus)value;

                
                // The status is written to the target node, and then the highlight and both cell
                // fields are updated.
                this.SetSourceRowStatus(src_index, status);
                this.PaneView.HighlightRowStatus(index, status);
                this.TargetSegmentTable["SegmentStatus", index].Value = status;
                this.TargetSegmentTable["SegmentStatus", index].Tag = status;

                return this.GetStatusRepresentation(status);
            }
            else if (attribute == "Translation")
            {
                ITokenizedString tokenized_target = value as ITokenizedString;

                ITokenizedString tokenized_source = this.SourceSegmentTable["Source", index].Tag as ITokenizedString;
                // A translation whose tags do not match the source, or whose well-formedness
                // differs from the source's, is only kept in the cell; the target document is not
                // changed.
                if (!tokenized_target.MatchesTagsWith(tokenized_source) || tokenized_target.IsWellFormed != tokenized_source.IsWellFormed)
                {
                    this.TargetSegmentTable[attribute, index].Tag = tokenized_target;
                    return tokenized_target.DisplayString;
                }
                else
                {
                    this.TargetSegmentTable[attribute, index].Tag = tokenized_target;
                    // The alt and title texts of the segment's elements are rows of their own: their
                    // translations stay, whatever texts the tags carry and wherever the marks put them.
                    var kept = this.SourceDocument.SelectSingleNode(src_xpath, this.NamespaceManager).SelectNodes(this.Xpath, this.NamespaceManager).OfType<XmlAttribute>()
                        .Select(a => new { Source = a, Target = this.TargetNodeFor(a) }).Where(a => a.Target != null).ToDictionary(a => a.Source, a => a.Target.Value);
                    // Setting InnerXml replaces all child nodes, which is why the attributes are
                    // captured first and restored after.
                    target.InnerXml = tokenized_target.TaggedString;
                    foreach (var a in kept)
                    {
                        XmlNode attr = this.TargetNodeFor(a.Key);
                        if (attr != null)
                            attr.Value = a.Value;
                    }
                    // The segment's elements are new nodes: where they carry alt or title rows, the segment data is found
                    // again, so Translations reads their texts.
                    if (kept.Count > 0)
                        this.FoundSegmentData = SegmentDatum.GetSegmentData(this.Xpath, this.NamespaceManager, this.SourceDocument.DocumentElement, this.Document.DocumentElement).ToList();
                    // Editing the page's head title also sends the target's new title text to the
                    // title command.
                    if (src_xpath.Contains("head[1]/title[1]"))
                    {
                        CommandRouter.TryInvoke(this.RootEditor, this, new LingoMdiEditorApi.EditTranslateTitleCommand(), Document.SelectSingleNode("/html[1]/head[1]/title[1]", NamespaceManager).InnerText);
                    }
                    return tokenized_target.DisplayString;
                }
            }
            else
            {
                return base.SetRowColumn(index, attribute, rootpath, value);
            }
        }

        public override void SetColumn(XmlNode root, string attribute, string value)
        {
            if (attribute == "SegmentStatus")
            {
                return; // don't bother
            }
            else if (attribute == "Translation")
            {
                string content = value;
                // A null value is stored as an empty string.
                if (String.IsNullOrEmpty(value))
                {
                    content = String.Empty;
                }
                // An element receives markup, an attribute receives plain text, and any other node
                // is handled by the base class.
                if (root.NodeType == XmlNodeType.Element)
                {
                    root.InnerXml = content;
                }
                else if (root.NodeType == XmlNodeType.Attribute)
                {
                    root.Value = content;
                }
                else
                {
                    base.SetColumn(root, attribute, value);
                }
            }
            else
            {
                base.SetColumn(root, attribute, value);
            }
        }

        public override object GetColumn(XmlNode root, string attribute)
        {
            if (attribute == "SegmentStatus")
            {
                return LingoProjectKit.LingoFile.GetStatusForSegment(root);
            }
            else if (attribute == "Translation")
            {
                // The same split as SetColumn: markup for an element, the value for an attribute,
                // and null for anything else.
                if (root.NodeType == XmlNodeType.Element)
                {
                    return root.InnerXml;
                }
                else if (root.NodeType == XmlNodeType.Attribute)
                {
                    return root.Value;
                }
                return null;
            }
            else
            {
                return base.GetColumn(root, attribute);
            }
        }

        public override object GetDisplayColumn(XmlNode root, string attribute)
        {
            if (attribute == "Translation" || attribute == "Source")
            {
                // Both text columns show the node's inner text with trailing white space removed.
                return root.InnerText.TrimEnd();
            }
            else
            {
                return base.GetDisplayColumn(root, attribute);
            }
        }

        protected override object GetRowColumn(int index, string attribute, PropertyPath rootpath)
        {
            return base.GetRowColumn(index, attribute, rootpath);
        }

    }

}
