using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.TextUtilitiesKit;

namespace TELTATRO.LingoTranslationMemoryInterfaceKit {
	/// <summary>
	/// Converts between a TMX seg element's content and a tokenized string. Tags go out as TMX
	/// bpt/ept/ph holding the XLIFF inline code, and come back as that code.
	/// </summary>
	public static class Tmx {
		public const string XmlLangAttribute = "xml:lang";

		public static ITokenizedString ToTokenizedString(XmlNode seg) {
			if (seg == null)
				return TokenizedString.Empty;
			StringBuilder xliff = new StringBuilder();
			foreach (XmlNode n in seg.ChildNodes)
				AppendXliff(xliff, n);
			return TokenizedString.CreateFromXliff(xliff.ToString());
		}

		static void AppendXliff(StringBuilder xliff, XmlNode n) {
			XmlElement e = n as XmlElement;
			if (e == null) {
				if (n.NodeType == XmlNodeType.Text || n.NodeType == XmlNodeType.CDATA || n.NodeType == XmlNodeType.Whitespace || n.NodeType == XmlNodeType.SignificantWhitespace || n.NodeType == XmlNodeType.EntityReference)
					xliff.Append(SecurityElement.Escape(n.InnerText));
				return;
			}
			switch (e.LocalName) {
				case "bpt":
				case "ept":
				case "ph":
				case "it": {
						string code = e.InnerText;
						// A tag written from XLIFF inline code holds that code; others are kept as
						// XLIFF's own bpt/ept/ph/it, which take an id where TMX has i or x.
						if (IsXliffInline(code)) {
							xliff.Append(code);
							return;
						}
						string id = e.HasAttribute("id") ? e.GetAttribute("id") : e.HasAttribute("i") ? e.GetAttribute("i") : e.GetAttribute("x");
						xliff.AppendFormat("<{0}{1}>{2}</{0}>", e.LocalName, id.Length > 0 ? " id=\"" + id + "\"" : "", SecurityElement.Escape(code));
						return;
					}
				case "hi":
				case "sub":
				case "ut":
					foreach (XmlNode c in e.ChildNodes)
						AppendXliff(xliff, c);
					return;
			}
			xliff.Append(SecurityElement.Escape(e.InnerText));
		}

		static bool IsXliffInline(string code) {
			foreach (string name in new[] { "<g ", "<g>", "</g>", "<x ", "<bx ", "<ex ", "<mrk ", "</mrk>" })
				if (code.StartsWith(name, StringComparison.Ordinal))
					return true;
			return false;
		}

		/// <summary>Writes the string into the seg element as TMX inline content.</summary>
		public static void SetSegment(XmlElement seg, ITokenizedString s) {
			seg.InnerXml = s == null ? string.Empty : s.TmxString;
		}
	}

	/// <summary>One language's text of a TMX translation unit (a tuv element).</summary>
	public class TranslationUnitVariant {
		public TranslationUnitVariant() {
		}

		public TranslationUnitVariant(XmlElement tuv) {
			Root = tuv;
		}

		/// <summary>The tuv element; null until the variant is added to a unit.</summary>
		public XmlElement Root { get; internal set; }

		public string Language {
			get { return Root == null ? null : (Root.HasAttribute(Tmx.XmlLangAttribute) ? Root.GetAttribute(Tmx.XmlLangAttribute) : Root.GetAttribute("lang")); }
		}

		public ITokenizedString TokenizedString {
			get { return Root == null ? TextUtilitiesKit.TokenizedString.Empty : Tmx.ToTokenizedString(Root["seg"]); }
		}
	}

	/// <summary>A TMX translation unit (tu element) and its variants in document order.</summary>
	public class TranslationUnit {
		readonly XmlElement mNode;
		readonly List<TranslationUnitVariant> mVariants = new List<TranslationUnitVariant>();

		public TranslationUnit(XmlNode node) {
			mNode = (XmlElement)node;
			foreach (XmlNode n in mNode.ChildNodes)
				if (n is XmlElement && n.LocalName == "tuv")
					mVariants.Add(new TranslationUnitVariant((XmlElement)n));
		}

		public int Count {
			get { return mVariants.Count; }
		}

		public TranslationUnitVariant this[int index] {
			get { return mVariants[index]; }
		}

		/// <summary>Adds the variant; one that has no tuv yet gets an empty one.</summary>
		public void Add(TranslationUnitVariant variant) {
			if (variant.Root == null) {
				XmlElement tuv = mNode.OwnerDocument.CreateElement("tuv");
				tuv.AppendChild(mNode.OwnerDocument.CreateElement("seg"));
				variant.Root = tuv;
			}
			mNode.AppendChild(variant.Root);
			mVariants.Add(variant);
		}
	}
}
