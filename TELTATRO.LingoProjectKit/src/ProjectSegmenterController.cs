using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

using TELTATRO.CoreKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;
using TELTATRO.XmlKit;

namespace TELTATRO.LingoProjectKit {
	/// <summary>
	/// Segments the topic files of a folder in place: the sentences of each block element go into
	/// segment elements (as the topic editors read them), and the segments of each file are counted.
	/// </summary>
	public class ProjectSegmenterController : Controller {
		static readonly string[] BlockElements = { "title", "p", "li", "h1", "h2", "h3", "h4", "h5", "h6", "td", "th", "dt", "dd", "caption", "pre" };
		static readonly Regex SentenceEnd = new Regex(@"(?<=[.!?\u3002])\s+");

		readonly IUrl mFolder;
		readonly List<IUrl> mBadFiles;

		public ProjectSegmenterController(IUrl folder, string language) : this(folder, language, null) {
		}

		public ProjectSegmenterController(IUrl folder, string language, List<IUrl> badFiles) {
			mFolder = folder;
			Language = language;
			mBadFiles = badFiles ?? new List<IUrl>();
			SegmentedFiles = new Dictionary<IUrl, int>();
		}

		/// <summary>The patterns of the files the segmenter handles, which get no XLIFF.</summary>
		public static StringList FilterList {
			get { return new StringList(string.Join(";", LingoProject.TopicExtensionList.Select(e => "*." + e)), ';'); }
		}

		public string Language { get; private set; }

		public Dictionary<IUrl, int> SegmentedFiles { get; private set; }

		public void Segment() {
			XmlSegmenter segmenter = XmlSegmenter.Create(Language);
			UrlList topics = FileSystem.Shared.CollectFiles(mFolder, FilterList.ToString(), FileTreeOperation.SkipHidden);
			ExecContext.SetProgress2(0, topics.Count);
			foreach (IUrl topic in topics) {
				ExecContext.ThrowOnAborted();
				ExecContext.IncProgress2(1);
				if (mBadFiles.Contains(topic))
					continue;
				ExecContext.SetStatus2(topic.Name);
				XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
				try {
					doc.Load(topic);
				} catch (XmlException e) {
					ExecContext.LogException(string.Format("{0}: {1}", topic.ToUIString(), e.Message));
					continue;
				}
				if (segmenter != null) {
					doc = segmenter.Segment(doc);
					doc.Save(topic);
				}
				SegmentedFiles[topic] = SegmentNodes(doc).Count();
			}
		}

		/// <summary>The sentences of the block elements that hold no other block element.</summary>
		public static IEnumerable<string> Segments(XmlDocument doc) {
			foreach (XmlNode n in doc.SelectNodes("//*"))
				if (BlockElements.Contains(n.LocalName) && !n.ChildNodes.Cast<XmlNode>().Any(c => BlockElements.Contains(c.LocalName)))
					foreach (string s in SentenceEnd.Split(Regex.Replace(n.InnerText, @"\s+", " ").Trim()))
						if (s.Length > 0)
							yield return s;
		}

		/// <summary>The texts of a topic its editor shows as rows (LingoTopicEditor), below the root; MadCap is the segments' prefix.</summary>
		public static string TopicXpath {
			get {
				return "descendant::head/title[count(child::MadCap:segment) = 0] "
					+ "| descendant::MadCap:segment "
					+ "| descendant::img/@alt | descendant::img/@title "
					+ "| descendant::*[@href]/@alt | descendant::*[@href]/@title "
					+ "| descendant::MadCap:equation/@alt | descendant::MadCap:equation/@title "
					+ "| descendant::MadCap:qrCode/@alt | descendant::MadCap:qrCode/@title "
					+ ""
					;
			}
		}

		/// <summary>The texts of a segmented topic or page layout its editor shows as rows, in document order: segment elements, a head title without any, alt and title attributes.</summary>
		public static IEnumerable<XmlNode> SegmentNodes(XmlDocument doc) {
			return SegmentNodes(doc.DocumentElement);
		}

		/// <summary>The rows below a node of a topic (TopicXpath) or of a page layout, whose root is no html element and whose frames' imgs, in the XHTML namespace, have alt and title rows too.</summary>
		public static IEnumerable<XmlNode> SegmentNodes(XmlNode node) {
			XmlNamespaceManager nsmgr;
			return node.SelectNodes(RowXpath(node.OwnerDocument, out nsmgr), nsmgr).Cast<XmlNode>();
		}

		/// <summary>
		/// The rows of a topic's source, each with the node that stands for it in the target as its editor
		/// pairs them (SegmentDatum): null where the target has none, or where there is no target.
		/// </summary>
		public static List<KeyValuePair<XmlNode, XmlNode>> SegmentPairs(XmlDocument source, XmlDocument target) {
			XmlNamespaceManager nsmgr;
			string xpath = RowXpath(source, out nsmgr);
			return SegmentDatum.GetSegmentData(xpath, nsmgr, source.DocumentElement, target == null ? null : target.DocumentElement)
				.Where(d => d.SourceNode != null).Select(d => new KeyValuePair<XmlNode, XmlNode>(d.SourceNode, d.TargetNode)).ToList();
		}

		static string RowXpath(XmlDocument doc, out XmlNamespaceManager nsmgr) {
			nsmgr = new XmlNamespaceManager(doc.NameTable);
			nsmgr.AddNamespace("MadCap", XmlDocumentWrapper.MadCapURI);
			nsmgr.AddNamespace("xhtml", XmlDocumentWrapper.XhtmlURI);
			string xpath = TopicXpath;
			if (doc.DocumentElement.LocalName != "html")
				xpath += " | descendant::xhtml:img/@alt | descendant::xhtml:img/@title";
			return xpath;
		}
	}
}
