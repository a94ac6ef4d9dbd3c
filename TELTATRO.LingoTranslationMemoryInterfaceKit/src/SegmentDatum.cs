using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace TELTATRO.LingoTranslationMemoryInterfaceKit {
	/// <summary>
	/// A translatable node of a file's source version with the node at the same place in its
	/// target version. The place is the source node's path from the root ("/html[1]/body[1]/p[2]"),
	/// which selects the target node in the target document (see GetTargetNode).
	/// </summary>
	public class SegmentDatum {
		public SegmentDatum(XmlNode source, XmlNode target, string sourceXpath) {
			SourceNode = source;
			TargetNode = target;
			SourceXpath = sourceXpath;
		}

		public XmlNode SourceNode { get; private set; }
		public XmlNode TargetNode { get; private set; }
		public string SourceXpath { get; private set; }

		/// <summary>True when the last GetSegmentData found a different number of nodes in the two versions.</summary>
		public static bool IsMisaligned { get; private set; }

		/// <summary>
		/// The nodes the xpath selects below the source root, each with the target node at its
		/// path (null when the target has none there), then the target nodes no source node
		/// matched, with no source. Without a source root every target node comes alone.
		/// </summary>
		public static IEnumerable<SegmentDatum> GetSegmentData(string xpath, XmlNamespaceManager nsmgr, XmlElement source_root, XmlElement target_root) {
			List<XmlNode> sources = source_root == null ? new List<XmlNode>() : source_root.SelectNodes(xpath, nsmgr).Cast<XmlNode>().ToList();
			List<XmlNode> targets = target_root == null ? new List<XmlNode>() : target_root.SelectNodes(xpath, nsmgr).Cast<XmlNode>().ToList();
			IsMisaligned = sources.Count != targets.Count;
			var data = new List<SegmentDatum>();
			var matched = new HashSet<XmlNode>();
			var segments = new HashSet<XmlNode>(sources);
			foreach (XmlNode source in sources) {
				string path = GetXpath(source, nsmgr);
				XmlNode target = target_root == null ? null : GetTargetNode(source, segments, target_root.OwnerDocument, nsmgr);
				if (target != null && !targets.Contains(target))
					target = null;
				if (target != null)
					matched.Add(target);
				data.Add(new SegmentDatum(source, target, path));
			}
			foreach (XmlNode target in targets.Where(t => !matched.Contains(t)))
				data.Add(new SegmentDatum(null, target, GetXpath(target, nsmgr)));
			return data;
		}

		/// <summary>
		/// The node of the target version that stands for a source node: the node at its path, but for
		/// an attribute of an element inside one of the segments, which a translation's marks may have
		/// moved, the same attribute of the target segment's element that stands for its element (see GetElementPairs).
		/// </summary>
		public static XmlNode GetTargetNode(XmlNode source, ICollection<XmlNode> segments, XmlDocument target, XmlNamespaceManager nsmgr) {
			XmlAttribute attribute = source as XmlAttribute;
			XmlElement element = attribute == null ? null : attribute.OwnerElement;
			XmlNode segment = element == null ? null : element.ParentNode;
			while (segment != null && !segments.Contains(segment))
				segment = segment.ParentNode;
			if (segment == null)
				return target.SelectSingleNode(GetXpath(source, nsmgr), nsmgr);
			XmlElement moved;
			GetElementPairs(segment, target.SelectSingleNode(GetXpath(segment, nsmgr), nsmgr), segments).TryGetValue(element, out moved);
			return moved == null ? null : moved.GetAttributeNode(attribute.LocalName, attribute.NamespaceURI);
		}

		/// <summary>
		/// The elements of a target segment that stand for those of its source segment: the element of
		/// like name and untranslated attributes (those that are not segments), of the same rank among
		/// its likes; the elements left, such as one whose picture was localized, pair up in their order with those left of their own name.
		/// </summary>
		public static Dictionary<XmlElement, XmlElement> GetElementPairs(XmlNode segment, XmlNode target_segment, ICollection<XmlNode> segments) {
			List<XmlElement> sources = segment.SelectNodes("descendant::*").Cast<XmlElement>().ToList();
			List<XmlElement> targets = target_segment == null ? new List<XmlElement>() : target_segment.SelectNodes("descendant::*").Cast<XmlElement>().ToList();
			var pairs = new Dictionary<XmlElement, XmlElement>();
			foreach (XmlElement element in sources) {
				Func<XmlElement, bool> like = e => e.LocalName == element.LocalName && e.NamespaceURI == element.NamespaceURI
					&& element.Attributes.Cast<XmlAttribute>().All(a => segments.Contains(a) || e.GetAttribute(a.LocalName, a.NamespaceURI) == a.Value);
				XmlElement moved = targets.Where(like).ElementAtOrDefault(sources.Where(like).ToList().IndexOf(element));
				if (moved != null && !pairs.ContainsValue(moved))
					pairs[element] = moved;
			}
			var left = targets.Where(e => !pairs.ContainsValue(e)).ToList();
			foreach (XmlElement element in sources.Where(e => !pairs.ContainsKey(e)).ToList()) {
				XmlElement moved = left.FirstOrDefault(e => e.LocalName == element.LocalName && e.NamespaceURI == element.NamespaceURI);
				if (left.Remove(moved))
					pairs[element] = moved;
			}
			return pairs;
		}

		/// <summary>The node's path from the document: a position among like-named siblings per step, "@name" for an attribute.</summary>
		public static string GetXpath(XmlNode node, XmlNamespaceManager nsmgr) {
			var steps = new List<string>();
			if (node is XmlAttribute) {
				XmlAttribute a = (XmlAttribute)node;
				steps.Add("@" + Step(a.LocalName, a.NamespaceURI, nsmgr));
				node = a.OwnerElement;
			}
			for (; node is XmlElement; node = node.ParentNode) {
				int position = 1;
				for (XmlNode n = node.PreviousSibling; n != null; n = n.PreviousSibling)
					if (n is XmlElement && n.LocalName == node.LocalName && n.NamespaceURI == node.NamespaceURI)
						position++;
				steps.Add(Step(node.LocalName, node.NamespaceURI, nsmgr) + "[" + position + "]");
			}
			steps.Reverse();
			var sb = new StringBuilder();
			foreach (string step in steps)
				sb.Append('/').Append(step);
			return sb.ToString();
		}

		static string Step(string localName, string ns, XmlNamespaceManager nsmgr) {
			if (string.IsNullOrEmpty(ns))
				return localName;
			string p = nsmgr == null ? null : nsmgr.LookupPrefix(ns);
			if (!string.IsNullOrEmpty(p))
				return p + ":" + localName;
			return "*[local-name()='" + localName + "' and namespace-uri()='" + ns + "']";
		}
	}
}
