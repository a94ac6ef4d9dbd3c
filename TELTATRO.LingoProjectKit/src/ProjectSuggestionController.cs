using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.XliffKit;
using TELTATRO.XmlKit;

namespace TELTATRO.LingoProjectKit {
	/// <summary>
	/// Applies a translation memory to a whole project: each segment not yet translated (XLIFF
	/// units, segments of topics) whose best match ranks at or above the threshold takes the
	/// memory's translation. Counts what it replaced and reports it per file.
	/// </summary>
	public class ProjectSuggestionController : Controller {
		readonly LingoProject mProject;
		readonly ITranslationMemoryController mMemory;
		readonly int mThreshold;
		readonly List<KeyValuePair<IUrl, int[]>> mFiles = new List<KeyValuePair<IUrl, int[]>>();

		public ProjectSuggestionController(LingoProject project, ITranslationMemoryController memory, int threshold) {
			mProject = project;
			mMemory = memory;
			mThreshold = threshold;
		}

		public int ReplacedSegmentCount { get; private set; }

		public int ReplacedWordCount { get; private set; }

		public void Process() {
			List<IUrl> files = mProject.CollectFiles().ToList();
			ExecContext.SetProgress2(0, files.Count);
			foreach (IUrl url in files) {
				ExecContext.ThrowOnAborted();
				ExecContext.IncProgress2(1);
				ExecContext.SetStatus2(url.Name);
				int segments = ReplacedSegmentCount, words = ReplacedWordCount;
				XliffFile xliff = XliffFile.GetXliff(url, mProject.SourceLanguage, mProject.Language);
				if (xliff != null) {
					if (ApplyToXliff(xliff))
						xliff.Save();
				} else if (url.HasExtensionIn(LingoProject.TopicExtensionList) && url.DoesFileExist()) {
					ApplyToTopic(url);
				}
				if (ReplacedSegmentCount > segments)
					mFiles.Add(new KeyValuePair<IUrl, int[]>(url, new[] { ReplacedSegmentCount - segments, ReplacedWordCount - words }));
			}
		}

		/// <summary>The memory's best translation when it ranks high enough, else null.</summary>
		ITranslationSuggestion Lookup(ITokenizedString source) {
			if (source == null || source.IsEmpty)
				return null;
			IList<ITranslationSuggestion> found = mMemory.Suggest(mProject.SourceLanguage, source, mProject.Language);
			ITranslationSuggestion best = found == null ? null : found.FirstOrDefault();
			return best != null && best.Rank >= mThreshold && best.TargetSegment != null ? best : null;
		}

		void Count(ITokenizedString source) {
			ReplacedSegmentCount++;
			ReplacedWordCount += Regex.Matches(source.DisplayString, @"\S+").Count;
		}

		/// <summary>Fills the XLIFF's units not yet translated (not saved); true when it took translations.</summary>
		public bool ApplyToXliff(XliffFile xliff) {
			bool changed = false;
			foreach (TranslationUnit tu in xliff.TranslationUnits) {
				TargetState state = tu.Target.State;
				if (state != TargetState.Neutral && state != TargetState.NeedsTranslation)
					continue;
				bool replaced = false;
				foreach (KeyValuePair<Segment, Segment> pair in Segment.AlignSegments(tu.Source.Segments, tu.Target.Segments)) {
					ITokenizedString source = pair.Key.TokenizedString;
					ITranslationSuggestion best = Lookup(source);
					if (best == null)
						continue;
					pair.Value.TokenizedString = best.TargetSegment;
					Count(source);
					replaced = true;
				}
				if (replaced) {
					tu.Target.State = TargetState.Translated;
					changed = true;
				}
			}
			return changed;
		}

		/// <summary>
		/// Reads the topic (LingoProject.LoadTopic) into doc: the segments of the topic's source (itself when the source is missing),
		/// each with the segment that stands for it in doc or null (SegmentPairs); null when the topic or its source is no XML (logged).
		/// </summary>
		internal static List<KeyValuePair<XmlNode, XmlNode>> LoadTopicSegments(LingoProject project, IUrl url, out XmlDocument doc, ExecContext log) {
			doc = LingoProject.LoadTopic(url, log);
			if (doc == null)
				return null;
			IUrl sourceUrl = project.GetSourceUrl(url);
			XmlDocument sourceDoc = sourceUrl != null && sourceUrl.DoesFileExist() ? LingoProject.LoadTopic(sourceUrl, log) : doc;
			return sourceDoc == null ? null : ProjectSegmenterController.SegmentPairs(sourceDoc, doc);
		}

		void ApplyToTopic(IUrl url) {
			XmlDocument doc;
			List<KeyValuePair<XmlNode, XmlNode>> segments = LoadTopicSegments(mProject, url, out doc, ExecContext);
			if (segments == null)
				return;
			bool changed = false;
			// The sentences first, then the alt and title texts taken again: the imgs of a filled sentence are new elements.
			foreach (bool attributes in new[] { false, true }) {
				if (attributes && segments.Count > 0)
					segments = ProjectSegmenterController.SegmentPairs(segments[0].Key.OwnerDocument, doc);
				foreach (KeyValuePair<XmlNode, XmlNode> pair in segments) {
					if (pair.Value == null || pair.Value is XmlAttribute != attributes || LingoFile.GetStatusForSegment(pair.Value, pair.Key) != SegmentStatus.Empty)
						continue;
					ITokenizedString source = TokenizedString.CreateFromTagged(pair.Key.InnerXml);
					ITranslationSuggestion best = Lookup(source);
					if (best == null)
						continue;
					pair.Value.InnerXml = best.TargetSegment.TaggedString;
					LingoFile.SetStatusForSegment(pair.Value, best.Rank >= 100 ? SegmentStatus.Exact : SegmentStatus.Fuzzy);
					Count(source);
					changed = true;
				}
			}
			if (changed)
				doc.Save(url);
		}

		/// <summary>An XHTML page: the totals, then a table of the files that took translations.</summary>
		public XmlDocument Report {
			get {
				XmlDocument doc = new XmlDocument();
				doc.LoadXml("<html xmlns=\"" + XmlDocumentWrapper.XhtmlURI + "\"><head><title/></head><body/></html>");
				doc.DocumentElement.LookupChild("head").LookupChild("title").InnerText = "Leverage TM";
				XmlNode body = doc.DocumentElement.LookupChild("body");
				body.AddChild("h1").InnerText = "Leverage TM";
				body.AddChild("p").InnerText = string.Format("Applied {0} segments with {1} words from {2}.",
					ReplacedSegmentCount, ReplacedWordCount, mMemory.DatabaseName);
				XmlNode table = body.AddChild("table");
				table.SetAttribute("id", "summary");
				XmlNode head = table.AddChild("tr");
				head.AddChild("th").InnerText = "File";
				head.AddChild("th").InnerText = "Segments";
				head.AddChild("th").InnerText = "Words";
				foreach (KeyValuePair<IUrl, int[]> f in mFiles) {
					XmlNode tr = table.AddChild("tr");
					tr.AddChild("td").InnerText = mProject.GetDisplayName(f.Key);
					tr.AddChild("td").InnerText = f.Value[0].ToString();
					tr.AddChild("td").InnerText = f.Value[1].ToString();
				}
				return doc;
			}
		}
	}
}
