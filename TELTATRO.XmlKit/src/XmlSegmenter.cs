using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace TELTATRO.XmlKit {
	/// <summary>
	/// Splits the text of a document's block elements into sentences, each wrapped in a segment
	/// element of the authoring tool's namespace: the units the topic editors translate.
	/// </summary>
	public class XmlSegmenter {
		internal static readonly string[] BlockElements = { "title", "p", "li", "h1", "h2", "h3", "h4", "h5", "h6", "td", "th", "dt", "dd", "caption", "pre" };
		// Latin sentences end at a mark followed by a space, CJK ones at the full-width mark itself.
		static readonly Regex SentenceEnd = new Regex(@"(?<=[.!?])\s+|(?<=[\u3002\uff01\uff1f])");

		XmlSegmenter(string language) {
			Language = language;
		}

		public string Language { get; private set; }

		/// <summary>The segmenter for a language; null without a language.</summary>
		public static XmlSegmenter Create(string language) {
			return string.IsNullOrEmpty(language) ? null : new XmlSegmenter(language);
		}

		/// <summary>A copy of the document with the sentences of its body's innermost block elements in segments; blocks already segmented stay as they are.</summary>
		public XmlDocument Segment(XmlDocument xml) {
			XmlDocument doc = (XmlDocument)xml.Clone();
			XmlElement root = doc.DocumentElement;
			if (root == null)
				return doc;
			string ns = root.GetNamespaceOfPrefix("MadCap");
			if (string.IsNullOrEmpty(ns)) {
				ns = XmlDocumentWrapper.MadCapURI;
				root.SetAttribute("xmlns:MadCap", ns);
			}
			List<XmlElement> blocks = root.SelectNodes("//*").Cast<XmlElement>()
				.Where(e => BlockElements.Contains(e.LocalName) && e.ParentNode.LocalName != "head"
					&& !e.SelectNodes(".//*").Cast<XmlElement>().Any(c => BlockElements.Contains(c.LocalName) || (c.LocalName == "segment" && c.NamespaceURI == ns)))
				.ToList();
			foreach (XmlElement block in blocks)
				SegmentBlock(block, ns);
			return doc;
		}

		static void SegmentBlock(XmlElement block, string ns) {
			List<XmlNode> nodes = block.ChildNodes.Cast<XmlNode>().ToList();
			foreach (XmlNode node in nodes)
				block.RemoveChild(node);
			XmlDocument doc = block.OwnerDocument;
			XmlElement current = null;
			foreach (XmlNode node in nodes) {
				var text = node as XmlCharacterData;
				if (text == null || node is XmlComment) {
					if (current == null && node is XmlElement)
						current = NewSegment(block, ns);
					(current ?? block).AppendChild(node);
					continue;
				}
				string value = text.Value;
				int start = 0;
				foreach (Match m in SentenceEnd.Matches(value)) {
					AppendText(block, ref current, ns, value.Substring(start, m.Index - start));
					current = null;
					if (m.Length > 0)
						block.AppendChild(doc.CreateTextNode(m.Value));
					start = m.Index + m.Length;
				}
				AppendText(block, ref current, ns, value.Substring(start));
			}
		}

		static void AppendText(XmlElement block, ref XmlElement current, string ns, string text) {
			if (text.Length == 0)
				return;
			if (current == null) {
				if (text.Trim().Length == 0) {
					block.AppendChild(block.OwnerDocument.CreateTextNode(text));
					return;
				}
				current = NewSegment(block, ns);
			}
			current.AppendChild(block.OwnerDocument.CreateTextNode(text));
		}

		static XmlElement NewSegment(XmlElement block, string ns) {
			XmlElement segment = block.OwnerDocument.CreateElement("MadCap", "segment", ns);
			block.AppendChild(segment);
			return segment;
		}
	}
}
