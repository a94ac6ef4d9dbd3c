/*
 * Shows an XLIFF file's translation units as paired source and target grid rows, one pair per
 * aligned segment pair, and writes grid edits back into those units. LoadNodes rereads the file
 * when nothing is unsaved, aligns each unit's segments, and fills one page of rows. Each row is
 * tagged with its unit and each cell with its segment. Edits reach the units through SetRowColumn
 * and SetSourceRowStatus. Two switch methods map segment statuses and XLIFF target states, and the
 * two mappings do not undo each other.
 */
namespace TELTATRO.LingoEditorKit
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Xml;
	using System.Windows.Forms;

	using TELTATRO;
	using TELTATRO.AppKit;
	using TELTATRO.CoreKit;
	using TELTATRO.XmlKit;
	using TELTATRO.XmlTextKit;
	using TELTATRO.TextUtilitiesKit;
	using TELTATRO.LingoProjectKit;
	using TELTATRO.GridViewEditorKit;
	using TELTATRO.XliffKit;
	using System.Windows.Forms.VisualStyles;
	using TELTATRO.LingoTranslationDictionaryKit;
	using TELTATRO.LingoTranslationMemoryInterfaceKit;
	using TranslationUnit = TELTATRO.XliffKit.TranslationUnit;

	public class LingoXliffEditor : LingoEditor
	{
		public override bool Save()
		{
			if ( XliffFile != null )
			{
				// Only a file still marked untranslated is promoted to in-progress once edited;
				// any other file status is left alone.
				if ( Modified > 0 && Project.GetTranslationStatus(this.CurrentUrl).Code == "untranslated" )
				{
					Project.SetTranslationStatus(this.CurrentUrl,
						FileTranslationStatus.StatusWithCode("in-progress"));
				}

				// The XLIFF is written before the base save, and only the base save's result is
				// returned.
				XliffFile.Save();
			}

			return base.Save();
		}

		public override bool SaveTo(IUrl url)
		{
			// Only image urls write anything, and they write to the url's property file; any other
			// url returns true without writing.
			if ( url.HasExtensionIn(LingoProject.ImageExtensionList) )
			{
				IUrl propFile = FileSystem.Shared.GetFilePropertyFile(url);

				return base.SaveTo(propFile);
			}

			return true;
		}

		public override System.IO.MemoryStream SaveToMemory(IUrl url)
		{
			// With no document loaded, an empty stream is returned instead of calling the base
			// method.
			if ( Document != null )
			{
				return base.SaveToMemory(url);
			}

			return new System.IO.MemoryStream();
		}

		public XliffFile XliffFile { get; protected set; }

		public override bool UseRowNodes
		{
			get { return true; }
		}

		public override string TypeLabel
		{
			get { return "Translation Editor"; }
		}

		public override IEnumerable<KeyValuePair<DataGridViewRow, ITokenizedString>> SourceSegments
		{
			get
			{
				// Expects every source row's Source cell Tag to hold a Segment, as LoadSegment and
				// LoadBlankRow set it.
				return this.SourceSegmentTable.Rows.Cast<DataGridViewRow>().Select(row =>
					new KeyValuePair<DataGridViewRow, ITokenizedString>(row,
						(row.Cells["Source"].Tag as Segment).TokenizedString));
			}
		}

		public override IEnumerable<KeyValuePair<DataGridViewRow, ITokenizedString>> TargetSegments
		{
			get
			{
				return this.TargetSegmentTable.Rows.Cast<DataGridViewRow>().Select(row =>
					new KeyValuePair<DataGridViewRow, ITokenizedString>(row,
						(row.Cells["Translation"].Tag as Segment).TokenizedString));
			}
		}

		public override IEnumerable<ITranslationSuggestion> Translations
		{
			get
			{
				if ( XliffFile != null )
				{
					// Rank counts aligned pairs across every unit in file order, not just the
					// shown page: the first pair gets 0 and the second gets 1.
					int rank = 0;

					foreach ( var pair in HarvestSegmentPairs(XliffFile.TranslationUnits) )
					{
						Segment srcSeg = pair.Value.Key;
						Segment tgtSeg = pair.Value.Value;

						yield return new TranslationSuggestion(srcSeg.TokenizedString, tgtSeg.TokenizedString, rank++);
					}
				}
			}
		}

		public LingoXliffEditor(LingoProject proj)
			: base(proj)
		{ /* no-op */ }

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
		}

		protected override void LoadData()
		{
			LoadNodes();
		}

		protected override void LoadNodes()
		{
			try
			{
				// These counters go up before the rows are cleared, and the finally block lowers
				// each one, so the counts are restored even if loading throws.
				++Loading;
				Rows.Clear();
				SourceSegmentTable.Rows.Clear();
				TargetSegmentTable.Rows.Clear();

				++SourceSegmentTable.DisableOperations;
				++TargetSegmentTable.DisableOperations;
				++SourceSegmentTable.InSetSelection;
				++TargetSegmentTable.InSetSelection;
				
				// With no unsaved change (opened, saved, or changes discarded) the rows come from the file.
				if ( XliffFile != null && Modified == 0 )
				{
					// Rereading from the url and restoring drops the in-memory units; while edits
					// are unsaved, the in-memory file is kept.
					XliffFile = XliffFile.GetXliff(XliffFile.Url, SourceLanguage, TargetLanguage);
					XliffFile.Restore();
				}

				if ( XliffFile != null )
				{
					var tuSegmentPairs = HarvestSegmentPairs(XliffFile.TranslationUnits);

					// One page of pairs is shown: with Offset 40 and RowsPerPage 20, pairs 40 to
					// 59 become rows.
					foreach ( var pair in tuSegmentPairs.Skip(Offset).Take(RowsPerPage) )
					{
						TranslationUnit tu = pair.Key;
						Segment srcSeg = pair.Value.Key;
						Segment tgtSeg = pair.Value.Value;

						DataGridViewRow srcRow = SpawnNewRow(this.SourceSegmentTable);
						DataGridViewRow tgtRow = SpawnNewRow(this.TargetSegmentTable);

						// Both rows share the unit, so a unit with several segments spans several
						// row pairs that all point to it.
						srcRow.Tag = tu;
						tgtRow.Tag = tu;

						tgtRow.Cells["SourceNode"].Value = tu.ToXml();
						Rows.Add(tgtSeg.TokenizedString);
						
						// Source
						LoadSegment(srcSeg, srcRow, "Source", tu.Target.State);

						// Translation
						LoadSegment(tgtSeg, tgtRow, "Translation", tu.Target.State);
					}
				}

				// Suggestions are cached only after this page's rows exist.
				CacheSuggestions();
			}
			finally
			{
				--SourceSegmentTable.DisableOperations;
				--TargetSegmentTable.DisableOperations;
				--SourceSegmentTable.InSetSelection;
				--TargetSegmentTable.InSetSelection;
				--Loading;
			}
		}

		IEnumerable<KeyValuePair<TranslationUnit, KeyValuePair<Segment, Segment>>> HarvestSegmentPairs(
			IEnumerable<TranslationUnit> units)
		{
			foreach ( TranslationUnit tu in units )
			{
				// Align source and translation segments for only the visible rows.
				foreach ( var pair in Segment.AlignSegments(tu.Source.Segments, tu.Target.Segments) )
				{
					yield return new KeyValuePair<TranslationUnit, KeyValuePair<Segment, Segment>>(
						tu, pair);
				}
			}
		}

		/// <summary>
		/// Finalized is written as NeedsReviewTranslation, which the reverse map reads back as
		/// Finalized; Proposed or any other status falls back to Neutral.
		/// </summary>
		private TargetState SegmentStatus2TargetState(SegmentStatus status)
		{
			switch ( status )
			{
				case SegmentStatus.Untranslated:
					return TargetState.NeedsTranslation;
				case SegmentStatus.Finalized:
					return TargetState.NeedsReviewTranslation;
				case SegmentStatus.Reviewed:
					return TargetState.ReviewerApproved;
				case SegmentStatus.Translated:
					return TargetState.Translated;
			}

			return TargetState.Neutral;
		}

		/// <summary>
		/// TranslationApproved, NeedsReviewTranslation and TranslationRejected all become
		/// Finalized; Neutral and any state not listed become Untranslated.
		/// </summary>
		private SegmentStatus TargetState2SegmentStatus(TargetState state)
		{
			switch ( state )
			{
				case TargetState.TranslationApproved:
					return SegmentStatus.Finalized;
				case TargetState.ReviewRejectedFinal:
					return SegmentStatus.Untranslated;
				case TargetState.Translated:
					return SegmentStatus.Translated;
				case TargetState.ReviewerApproved:
					return SegmentStatus.Reviewed;
				case TargetState.NeedsReviewTranslation:
					return SegmentStatus.Finalized; // needs-review-translation, which really means "approved"
				case TargetState.NeedsTranslation:
					return SegmentStatus.Untranslated;
				case TargetState.TranslationRejected:
					return SegmentStatus.Finalized;
			}

			return SegmentStatus.Untranslated;
		}

		/// <summary>
		/// A blank row added at the end (a split pushing segments down) gets a unit of the file, new
		/// or the one it had, right after the unit of the row above it, so the file keeps the rows' order.
		/// </summary>
		protected override void LoadBlankRow(DataGridViewRow sourceRow, DataGridViewRow targetRow)
		{
			if ( XliffFile == null )
			{
				return;
			}

			// The first row has no row above, so a new unit for it is added with a null neighbour.
			TranslationUnit above = sourceRow.Index > 0 ? SourceSegmentTable.Rows[sourceRow.Index - 1].Tag as TranslationUnit : null;
			TranslationUnit tu = sourceRow.Tag as TranslationUnit;
			// A row that already carries a unit has that unit's element moved right after the unit
			// above; with no unit above, it stays in place.
			if ( tu != null )
			{
				if ( above != null )
				{
					above.Element.ParentNode.InsertAfter(tu.Element, above.Element);
				}
				return;
			}

			// Both cells are tagged with the first segments of the new unit, which assumes the new
			// unit has at least one source and one target segment.
			tu = XliffFile.AddTranslationUnit(above);
			sourceRow.Tag = tu;
			targetRow.Tag = tu;
			sourceRow.Cells["Source"].Tag = tu.Source.Segments[0];
			targetRow.Cells["Translation"].Tag = tu.Target.Segments[0];
		}

		/// <summary>A blank row removed from the end takes its unit out of the file, unless another row shows that unit.</summary>
		protected override void UnloadBlankRow(DataGridViewRow sourceRow, DataGridViewRow targetRow)
		{
			TranslationUnit tu = sourceRow.Tag as TranslationUnit;
			// The ParentNode check keeps a detached unit from being removed again.
			if ( tu != null && tu.Element.ParentNode != null && ! SourceSegmentTable.Rows.Cast<DataGridViewRow>().Any(row => row.Tag == tu) )
			{
				tu.Element.ParentNode.RemoveChild(tu.Element);
			}
		}

		void LoadSegment(Segment seg, DataGridViewRow row, string columnName, TargetState state)
		{
			// Trailing whitespace is trimmed only for display; the cell Tag keeps the Segment that
			// later edits change.
			row.Cells[columnName].Value = seg.DisplayString.TrimEnd();
			row.Cells[columnName].Tag = seg;

			SegmentStatus status = TargetState2SegmentStatus(state);

			// When a translation memory is present, an untranslated segment is shown as Proposed:
			// NeedsTranslation maps to Untranslated, which then becomes Proposed.
			if ( status == SegmentStatus.Untranslated && TranslationMemory != null )
			{
				status = SegmentStatus.Proposed;
			}

			SetProposedStatus(row.Index, status);
		}

		protected override void SetSourceRowStatus(int srcIndex, SegmentStatus status)
		{
			// The source index is mapped to the display index first, so the unit is looked up on
			// the row actually shown at that position.
			int i = this.TargetSegmentTable.SourceIndex2DisplayIndex(srcIndex);

			DataGridViewRow tgtRow = this.TargetSegmentTable.Rows[i];

			TranslationUnit tu = tgtRow.Tag as TranslationUnit;
			// The unit's target state is updated before the base method handles the row status.
			tu.Target.State = SegmentStatus2TargetState(status);

			base.SetSourceRowStatus(srcIndex, status);
		}

		public override void SetColumn(XmlNode root, string attribute, string value)
		{
			if ( attribute == "Translation" )
			{
				// Null or empty clears the element's children; any other value is parsed as XML
				// markup and replaces them.
				string xliffMarkup = string.IsNullOrEmpty(value) ? string.Empty : value;
				root.InnerXml = xliffMarkup;
			}
			else
			{
				base.SetColumn(root, attribute, value);
			}
		}

		protected override object SetRowColumn(int index, string attribute, PropertyPath rootpath, object value)
		{
			if ( attribute == "SegmentStatus" )
			{
				// The state is written to the unit first, then the highlight and the cell's value
				// and tag are set to the same status.
				SegmentStatus status = (SegmentStatus)value;

				TranslationUnit tu = this.TargetSegmentTable.Rows[index].Tag as TranslationUnit;
				tu.Target.State = SegmentStatus2TargetState(status);

				PaneView.HighlightRowStatus(index, status);
				this.TargetSegmentTable[attribute, index].Value = status;
				this.TargetSegmentTable[attribute, index].Tag = status;

				return GetStatusRepresentation(status);
			}
			else if ( attribute == "Translation" )
			{
				ITokenizedString val;
				// Null becomes an empty tokenized string; a string is parsed as XLIFF markup; an
				// ITokenizedString is used as it is.
				if ( value == null )
				{
					val = TokenizedString.Empty;
				}
				else
				{
					val = (value is ITokenizedString) ? value as ITokenizedString :
						TokenizedString.CreateFromXliff(value.ToString());
				}

				Segment s = this.TargetSegmentTable[attribute, index].Tag as Segment;
				// The segment held in the cell Tag is changed in place, and its trimmed display
				// string is returned for the cell.
				s.TokenizedString = val;

				return s.DisplayString.TrimEnd();
			}
			else if ( attribute == "Source" )
			{
				// Joining and splitting move source text between rows.
				Segment s = this.SourceSegmentTable[attribute, index].Tag as Segment;
				// Convert.ToString turns null into an empty string, so a null value yields an
				// empty segment.
				s.TokenizedString = value as ITokenizedString ?? TokenizedString.CreateFromXliff(Convert.ToString(value));

				return s.DisplayString.TrimEnd();
			}
			
			return base.SetRowColumn(index, attribute, rootpath, value);
		}

		public override object GetColumn(XmlNode root, string attribute)
		{
			if ( attribute == "Translation" )
			{
				// Any non-element node gives null.
				if ( root.NodeType == XmlNodeType.Element )
				{
					return root.InnerXml;
				}

				return null;
			}
			else
			{
				return base.GetColumn(root, attribute);
			}
		}

		protected override object GetRowColumn(int index, string attribute, PropertyPath rootpath)
		{
			if ( attribute == "Source" )
			{
				// The tokenized string is returned rather than the trimmed text shown in the cell.
				return ((Segment)this.SourceSegmentTable[attribute, index].Tag).TokenizedString;
			}
			else if ( attribute == "Translation" )
			{
				return ((Segment)this.TargetSegmentTable[attribute, index].Tag).TokenizedString;
			}
			else
			{
				return base.GetRowColumn(index, attribute, rootpath);
			}
		}

		protected override void Open1(IUrl url)
		{
			try
			{
				// If loading fails, the error is reported and nothing is opened; XliffFile keeps
				// whatever value it had before.
				XliffFile = XliffFile.GetXliff(url, SourceLanguage, TargetLanguage);
			}
			catch ( Exception ex )
			{
				UA.ReportException(string.Format("Failed to load XLIFF for {0}\n\n{1}", url.Name, ex.Message));
				return;
			}

			IUrl pxUrl = FileSystem.Shared.GetFilePropertyFile(url);

			// If we've already extracted the PX, use it below.
			// Otherwise, if this is a known office extension ...
			if ( pxUrl.DoesFileExist() )
			{
				// An existing property file takes precedence over both the office and XML
				// branches.
				base.Open1(pxUrl);
			}
			else if ( url.HasExtensionIn("ppt;pptx;doc;docx;rtf") )
			{
				// A null XLIFF for a ppt, pptx, doc, docx or rtf file is reported as a missing
				// application: PowerPoint for extensions starting with "pp", Word for all the
				// others.
				if ( XliffFile == null )
				{
					UA.ReportException(string.Format("Unable to open this file because {0} is not installed.",
						url.Extension.StartsWith("pp") ? "PowerPoint" : "Word"));
					return;
				}

				IUrl xmlFile = XliffFile.Original;

				// The XLIFF's original is opened as XML, so an original without an xml extension
				// has one added.
				if ( ! xmlFile.HasExtensionIn("xml") )
				{
					xmlFile = xmlFile.AddExtension("xml");
				}

				// Open the original xml file, because that's what property files source from.
				base.Open1(xmlFile);
			}
			else if ( XmlDocumentWrapper.IsXmlFile(url) )
			{
				// File isn't office file. AND there's no property file.  Just open source file.
				base.Open1(url);
			}
		}

		protected override void LoadDiff(XmlNode node, DataGridViewRow row)
		{
			// Diff loading is left entirely to the base editor.
			base.LoadDiff(node, row);
		}
	}
}
