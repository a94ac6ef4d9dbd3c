/*
 * Static helpers that read typed attribute values with a fallback, write attributes back in an
 * invariant text form, and find or create child and descendant elements by name. XmlNodeExtensions
 * only forwards to them as extension methods. The readers never throw on a missing or unparsable
 * value; they return the caller's default. FormatValue produces text that GetAttributeBool,
 * GetAttributeDateTime and GetAttributeEnum read back. Urls are stored relative to a folder, with
 * "/" between parts (MakeRelative), and resolved against the same folder (GetAttributeUrl). An
 * instance wraps one node and lazily builds a namespace manager from the xmlns declarations on it
 * and its ancestors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.XmlKit {
	/// <summary>Whether a node is new or changed against an earlier version of its file.</summary>
	public enum XmlDiffStatus {
		None,
		New,
		Changed,
		Deleted,
		UNKNOWN
	}

	/// <summary>
	/// Helpers to read and write attributes and child elements of XML nodes, and a wrapper of one
	/// node that gives its namespaces.
	/// </summary>
	public class XmlNodeWrapper {
		/// <summary>The attribute that holds a node's diff status.</summary>
		public const string DiffStatusAttribute = "DiffStatus";

		/// <summary>
		/// The wrapped node; it may be an XmlDocument itself, which NamespaceManager handles.
		/// </summary>
		readonly XmlNode mNode;
		/// <summary>
		/// Null until NamespaceManager is first read, then reused. Declarations added to the tree
		/// after that first read are not picked up.
		/// </summary>
		XmlNamespaceManager mNamespaceManager;

		public XmlNodeWrapper(XmlNode node) {
			mNode = node;
		}

		public XmlNode Node {
			get { return mNode; }
		}

		/// <summary>A namespace manager knowing the prefixes declared on the node and its ancestors.</summary>
		public XmlNamespaceManager NamespaceManager {
			get {
				if (mNamespaceManager == null) {
					// A document node has no OwnerDocument, so the node is tried as the document
					// first.
					XmlDocument doc = mNode as XmlDocument ?? mNode.OwnerDocument;
					mNamespaceManager = new XmlNamespaceManager(doc.NameTable);
					// The walk climbs to the root and stops at the document node, whose Attributes
					// is null. Because the closer node is visited first and the LookupNamespace
					// check skips a prefix that is already bound, the nearest declaration of a
					// prefix wins.
					for (XmlNode n = mNode; n != null && n.Attributes != null; n = n.ParentNode)
						foreach (XmlAttribute a in n.Attributes) {
							// Only prefixed declarations (xmlns:p) are taken. A default xmlns
							// attribute has an empty Prefix and is skipped, so a namespace with no
							// prefix gets no entry here.
							if (a.Prefix == "xmlns" && mNamespaceManager.LookupNamespace(a.LocalName) == null)
								mNamespaceManager.AddNamespace(a.LocalName, a.Value);
						}
				}
				return mNamespaceManager;
			}
		}

		#region Attributes

		/// <summary>
		/// A null node, or a node without attributes (text, document), yields the default.
		/// Attributes[name] matches the attribute's qualified name.
		/// </summary>
		public static string GetAttributeString(XmlNode node, string name, string defaultValue) {
			if (node == null || node.Attributes == null)
				return defaultValue;
			XmlAttribute a = node.Attributes[name];
			return a == null ? defaultValue : a.Value;
		}

		/// <summary>
		/// Parsing uses NumberStyles.Integer with the invariant culture, so " 7 " reads as 7.
		/// "1.5", "abc" or a value beyond int range all yield the default.
		/// </summary>
		public static int GetAttributeInt(XmlNode node, string name, int defaultValue) {
			int value;
			string s = GetAttributeString(node, name, null);
			return s != null && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
		}

		/// <summary>
		/// The value is trimmed and lower-cased before the match, so " True " and "1" give true and
		/// "FALSE" gives false. Anything else, such as "yes", gives the default.
		/// </summary>
		public static bool GetAttributeBool(XmlNode node, string name, bool defaultValue) {
			string s = GetAttributeString(node, name, null);
			if (s == null)
				return defaultValue;
			s = s.Trim().ToLowerInvariant();
			if (s == "true" || s == "1")
				return true;
			if (s == "false" || s == "0")
				return false;
			return defaultValue;
		}

		/// <summary>
		/// An empty value counts as missing. RoundtripKind keeps the kind written in the text:
		/// "2020-01-01T00:00:00Z" reads as Utc, and a value with no zone reads as Unspecified.
		/// </summary>
		public static DateTime GetAttributeDateTime(XmlNode node, string name, DateTime defaultValue) {
			string s = GetAttributeString(node, name, null);
			if (string.IsNullOrEmpty(s))
				return defaultValue;
			try {
				return XmlConvert.ToDateTime(s, XmlDateTimeSerializationMode.RoundtripKind);
			} catch (FormatException) {
				return defaultValue;
			}
		}

		/// <summary>
		/// The match ignores case, so "changed" reads as XmlDiffStatus.Changed. Enum.TryParse also
		/// accepts a number string, so "7" yields (XmlDiffStatus)7 even though no member has that
		/// value.
		/// </summary>
		public static T GetAttributeEnum<T>(XmlNode node, string name, T defaultValue) where T : struct {
			T value;
			string s = GetAttributeString(node, name, null);
			return s != null && Enum.TryParse(s, true, out value) ? value : defaultValue;
		}

		/// <summary>An url kept relative to a folder.</summary>
		public static IUrl GetAttributeUrl(XmlNode node, string name, IUrl folder) {
			// A missing or empty value gives null. folder is only used when the stored path is
			// relative.
			string s = GetAttributeString(node, name, null);
			if (string.IsNullOrEmpty(s))
				return null;
			// Both separators become the platform's, so values written with "/" by MakeRelative
			// resolve on any system.
			s = s.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
			// A relative value is combined with the folder and normalized. For example,
			// "../img/a.png" against folder C:\p\Target resolves to C:\p\img\a.png.
			return Path.IsPathRooted(s) ? new Url(s) : new Url(Path.GetFullPath(Path.Combine(folder.ToFileSystemPath(), s)));
		}

		/// <summary>Sets an attribute to a value in the one text format used throughout; null removes it.</summary>
		public static void SetAttribute(XmlNode node, string name, object value) {
			// Only this overload removes on null; SetAttributeString would write an empty
			// attribute instead.
			if (value == null) {
				if (node.Attributes != null && node.Attributes[name] != null)
					node.Attributes.Remove(node.Attributes[name]);
				return;
			}
			SetAttributeString(node, name, FormatValue(value));
		}

		public static void SetAttributeString(XmlNode node, string name, string value) {
			// node.Attributes must not be null, so node must be an element.
			XmlAttribute a = node.Attributes[name];
			if (a == null) {
				XmlDocument doc = node.OwnerDocument;
				// For a prefixed name other than xml:, the namespace comes from the prefix's
				// declaration in scope at the node. If the prefix is undeclared, "urn:" plus the
				// prefix is used, so the attribute still gets a non-empty namespace. Names with
				// the xml prefix take the else branch.
				int colon = name.IndexOf(':');
				if (colon > 0 && name.Substring(0, colon) != "xml") {
					string ns = node.GetNamespaceOfPrefix(name.Substring(0, colon));
					a = doc.CreateAttribute(name, string.IsNullOrEmpty(ns) ? "urn:" + name.Substring(0, colon) : ns);
				} else {
					a = doc.CreateAttribute(name);
				}
				// An attribute that already exists keeps its namespace; only its value is replaced
				// below.
				node.Attributes.Append(a);
			}
			// A null value here writes an empty attribute rather than removing it.
			a.Value = value ?? string.Empty;
		}

		/// <summary>Keeps an url relative to a folder.</summary>
		public static void SetAttribute(XmlNode node, string name, IUrl folder, IUrl url) {
			SetAttributeString(node, name, MakeRelative(folder, url));
		}

		/// <summary>
		/// Each branch writes the form that the readers parse back. bool becomes "true"/"false" for
		/// GetAttributeBool. DateTime is written round-trip style for GetAttributeDateTime. Guid
		/// uses the hyphenated "D" form. Numbers and enums are IFormattable and are written
		/// invariant: 1.5 gives "1.5" in any culture, and XmlDiffStatus.Changed gives "Changed" for
		/// GetAttributeEnum.
		/// </summary>
		public static string FormatValue(object value) {
			if (value is bool)
				return (bool)value ? "true" : "false";
			if (value is DateTime)
				return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
			if (value is Guid)
				return ((Guid)value).ToString("D");
			if (value is IFormattable)
				return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
			return value.ToString();
		}

		/// <summary>The path of url relative to folder, with "/" between the parts.</summary>
		public static string MakeRelative(IUrl folder, IUrl url) {
			// The trailing separator makes Uri treat the folder as a directory. Without it, the
			// last folder name would be taken as a file name. For example, C:\p\Target and
			// C:\p\Target\a\b.htm give "a/b.htm", but with no trailing separator they would give
			// "Target/a/b.htm".
			string f = Path.GetFullPath(folder.ToFileSystemPath()).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
			string u = Path.GetFullPath(url.ToFileSystemPath());
			Uri rel = new Uri(f).MakeRelativeUri(new Uri(u));
			// MakeRelativeUri escapes characters such as spaces as %20; unescaping turns them back
			// into plain path text. A url outside the folder comes out with "../" steps.
			return Uri.UnescapeDataString(rel.ToString());
		}

		public static XmlDiffStatus GetDiffStatus(XmlNode node) {
			// A missing or unparsable attribute reads as None.
			return GetAttributeEnum(node, DiffStatusAttribute, XmlDiffStatus.None);
		}

		#endregion

		#region Children and descendants

		static bool HasName(XmlNode n, string name) {
			// An element matches by its qualified or its local name, so "x:file" and "file" both
			// find an element x:file. Only elements match.
			return n.NodeType == XmlNodeType.Element && (n.Name == name || n.LocalName == name);
		}

		public static XmlNode AddChild(XmlNode parent, string name) {
			XmlDocument doc = parent as XmlDocument ?? parent.OwnerDocument;
			// A prefixed name takes the namespace bound to that prefix at the parent. An
			// unprefixed name takes the parent's own namespace, so a child under an element in a
			// default namespace stays in that namespace. On a document parent, NamespaceURI is
			// empty.
			XmlNode child = doc.CreateElement(name, name.Contains(":") ? parent.GetNamespaceOfPrefix(name.Substring(0, name.IndexOf(':'))) : parent.NamespaceURI);
			return parent.AppendChild(child);
		}

		public static XmlNode LookupChild(XmlNode parent, string name) {
			if (parent == null)
				return null;
			// Direct children only; the first match in document order.
			return parent.ChildNodes.Cast<XmlNode>().FirstOrDefault(n => HasName(n, name));
		}

		/// <summary>The child of that name, added when there is none.</summary>
		public static XmlNode AquireChild(XmlNode parent, string name) {
			// The node created when none exists gets its namespace as AddChild chooses it.
			return LookupChild(parent, name) ?? AddChild(parent, name);
		}

		public static XmlNodeList LookupChildren(XmlNode parent, string name) {
			// The result is a list copied at the call, so later changes to the parent's children
			// do not show in it. A null parent gives an empty list.
			return new NodeList(parent == null ? new List<XmlNode>() : parent.ChildNodes.Cast<XmlNode>().Where(n => HasName(n, name)).ToList());
		}

		/// <summary>
		/// Depth-first, pre-order, which is document order. It covers every node type, not only
		/// elements, and leaves out the node itself. Each level nests another iterator, so the cost
		/// grows with the depth of the tree.
		/// </summary>
		static IEnumerable<XmlNode> Descendants(XmlNode node) {
			if (node == null)
				yield break;
			foreach (XmlNode c in node.ChildNodes) {
				yield return c;
				foreach (XmlNode d in Descendants(c))
					yield return d;
			}
		}

		public static XmlNode LookupDecendant(XmlNode node, string name) {
			return Descendants(node).FirstOrDefault(n => HasName(n, name));
		}

		public static List<XmlNode> LookupDecendants(XmlNode node, string name) {
			return Descendants(node).Where(n => HasName(n, name)).ToList();
		}

		public static XmlNode LookupDecendantWithId(XmlNode node, string id) {
			// Only the unprefixed "id" attribute is compared, and the comparison is exact. The
			// node passed in is not itself tested.
			return Descendants(node).FirstOrDefault(n => n.NodeType == XmlNodeType.Element && GetAttributeString(n, "id", null) == id);
		}

		/// <summary>The elements of that name whose attribute has the value; any value when it is null.</summary>
		public static IEnumerable<XmlNode> LookupDescendantsWithAttribute(XmlNode node, string name, string attribute, string value) {
			// A null value matches any element of that name that has the attribute; an attribute
			// with an empty value still counts as present.
			return Descendants(node).Where(n => HasName(n, name) && GetAttributeString(n, attribute, null) != null
				&& (value == null || GetAttributeString(n, attribute, null) == value));
		}

		/// <summary>The element of that name whose attribute holds url relative to folder.</summary>
		public static XmlNode LookupDescendantWithAttribute(XmlNode node, string name, string attribute, IUrl folder, IUrl url) {
			// Stored values may hold "\" written elsewhere, so they are turned into "/" before the
			// exact, case-sensitive comparison with MakeRelative's form.
			string rel = MakeRelative(folder, url);
			return LookupDescendantsWithAttribute(node, name, attribute, null)
				.FirstOrDefault(n => GetAttributeString(n, attribute, null).Replace('\\', '/') == rel);
		}

		/// <summary>
		/// A fixed list behind XmlNodeList, so callers get a copied result in the API type.
		/// </summary>
		internal class NodeList : XmlNodeList {
			readonly List<XmlNode> mNodes;

			public NodeList(List<XmlNode> nodes) {
				mNodes = nodes;
			}

			public override int Count {
				get { return mNodes.Count; }
			}

			public override XmlNode Item(int index) {
				// An out-of-range index gives null rather than throwing, as XmlNodeList.Item does.
				return index >= 0 && index < mNodes.Count ? mNodes[index] : null;
			}

			public override IEnumerator GetEnumerator() {
				return mNodes.GetEnumerator();
			}
		}

		#endregion
	}

	/// <summary>The XmlNodeWrapper helpers as methods of the nodes.</summary>
	public static class XmlNodeExtensions {
		public static string GetAttributeString(this XmlNode node, string name, string defaultValue) {
			return XmlNodeWrapper.GetAttributeString(node, name, defaultValue);
		}

		public static int GetAttributeInt(this XmlNode node, string name, int defaultValue) {
			return XmlNodeWrapper.GetAttributeInt(node, name, defaultValue);
		}

		public static bool GetAttributeBool(this XmlNode node, string name, bool defaultValue) {
			return XmlNodeWrapper.GetAttributeBool(node, name, defaultValue);
		}

		public static IUrl GetAttributeUrl(this XmlNode node, string name, IUrl folder) {
			return XmlNodeWrapper.GetAttributeUrl(node, name, folder);
		}

		public static void SetAttribute(this XmlNode node, string name, object value) {
			XmlNodeWrapper.SetAttribute(node, name, value);
		}

		public static void SetAttribute(this XmlNode node, string name, IUrl folder, IUrl url) {
			XmlNodeWrapper.SetAttribute(node, name, folder, url);
		}

		public static XmlNode AddChild(this XmlNode parent, string name) {
			return XmlNodeWrapper.AddChild(parent, name);
		}

		public static XmlNode LookupChild(this XmlNode parent, string name) {
			return XmlNodeWrapper.LookupChild(parent, name);
		}

		/// <summary>The first child element of that name whose attribute has the value; null when none.</summary>
		public static XmlNode LookupChildWithAttribute(this XmlNode parent, string name, string attribute, string value) {
			// The attribute value must be equal; a null value matches children that lack the
			// attribute.
			return XmlNodeWrapper.LookupChildren(parent, name).Cast<XmlNode>().FirstOrDefault(n => XmlNodeWrapper.GetAttributeString(n, attribute, null) == value);
		}

		public static XmlNode AquireChild(this XmlNode parent, string name) {
			return XmlNodeWrapper.AquireChild(parent, name);
		}

		public static XmlNode LookupDecendant(this XmlNode node, string name) {
			return XmlNodeWrapper.LookupDecendant(node, name);
		}

		/// <summary>The elements of that name whose attribute has the value (any value when it is null), in document order.</summary>
		public static XmlNodeList LookupDescendantsWithAttribute(this XmlNode node, string name, string attribute, string value) {
			// The lazy sequence is materialized here, so the returned list does not change as the
			// tree does.
			return new XmlNodeWrapper.NodeList(XmlNodeWrapper.LookupDescendantsWithAttribute(node, name, attribute, value).ToList());
		}

		/// <summary>The child of that name whose attribute has the value; added at the end when there is none.</summary>
		public static XmlNode AquireChildWithAttribute(this XmlNode parent, string name, string attribute, string value) {
			// Unlike HasName, this compares only the qualified Name. A prefixed child is therefore
			// not found by its local name, and a new child is added instead. With a null value, a
			// child lacking the attribute matches; if none does, the new child gets no attribute,
			// because SetAttribute with null removes it.
			XmlNode child = parent.ChildNodes.Cast<XmlNode>().FirstOrDefault(n => n.NodeType == XmlNodeType.Element && n.Name == name && XmlNodeWrapper.GetAttributeString(n, attribute, null) == value);
			if (child == null) {
				child = XmlNodeWrapper.AddChild(parent, name);
				XmlNodeWrapper.SetAttribute(child, attribute, value);
			}
			return child;
		}
	}
}
