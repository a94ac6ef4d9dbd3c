using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.XmlTextApi;

namespace TELTATRO.TextUtilitiesKit {
	/// <summary>
	/// A segment as a row of text runs and inline tags. XLIFF inline elements (g, x, bx, ex, bpt,
	/// ept, ph, it, mrk) are kept as they are; any other element of tagged text becomes a
	/// bpt/ept pair (or a ph when empty) that carries the element as its native code.
	/// </summary>
	public class TokenizedString : ITokenizedString {
		// Each token is either a string (text) or a TagToken.
		readonly List<object> mTokens = new List<object>();

		public TokenizedString(string text) {
			if (!string.IsNullOrEmpty(text))
				mTokens.Add(text);
		}

		TokenizedString(IEnumerable<object> tokens) {
			foreach (object t in tokens)
				AddToken(t);
		}

		public static ITokenizedString Empty {
			get { return new TokenizedString((string)null); }
		}

		/// <summary>Text that holds markup is read as tagged text, anything else as plain text.</summary>
		public static ITokenizedString Create(string text) {
			if (text != null && text.IndexOf('<') >= 0)
				return CreateFromTagged(text);
			return new TokenizedString(text);
		}

		public static ITokenizedString CreateFromTagged(string tagged) {
			return Parse(tagged);
		}

		/// <summary>Tagged text whose elements, in their order, take the given numbers instead of their rank.</summary>
		public static ITokenizedString CreateFromTagged(string tagged, IEnumerable<int> numbers) {
			return Parse(tagged, numbers);
		}

		public static ITokenizedString CreateFromXliff(string xliff) {
			return Parse(xliff);
		}

		/// <summary>The restype names the kind of the native code; the tags keep it as written.</summary>
		public static ITokenizedString CreateFromXliff(string xliff, string restype) {
			return Parse(xliff);
		}

		/// <summary>
		/// The text of the suggestion with the tags of the original: a text whose tags already match
		/// is kept; otherwise the original's leading and trailing tags are put around the plain text.
		/// </summary>
		public static ITokenizedString MergeTags(ITokenizedString original, ITokenizedString text) {
			TokenizedString o = original as TokenizedString;
			if (text == null)
				return original;
			if (o == null || text.MatchesTagsWith(original))
				return text;
			var lead = o.mTokens.TakeWhile(t => t is TagToken);
			var rest = o.mTokens.Skip(lead.Count()).ToList();
			var trail = rest.AsEnumerable().Reverse().TakeWhile(t => t is TagToken).Reverse();
			return new TokenizedString(lead.Concat(new object[] { text.DisplayString }).Concat(trail));
		}

		static ITokenizedString Parse(string s, IEnumerable<int> numbers = null) {
			if (string.IsNullOrEmpty(s))
				return new TokenizedString((string)null);
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;
			try {
				doc.LoadXml("<seg>" + s + "</seg>");
			} catch (XmlException) {
				return new TokenizedString(s);
			}
			TokenizedString ts = new TokenizedString((string)null);
			int nextId = 1;
			foreach (XmlNode n in doc.DocumentElement.ChildNodes)
				CollectIds(n, ref nextId);
			IEnumerator<int> ids = (numbers ?? Enumerable.Empty<int>()).GetEnumerator();
			foreach (XmlNode n in doc.DocumentElement.ChildNodes)
				ts.ReadNode(n, ref nextId, ids);
			return ts;
		}

		static void CollectIds(XmlNode n, ref int nextId) {
			int id;
			XmlElement e = n as XmlElement;
			if (e == null)
				return;
			if (int.TryParse(e.GetAttribute("id"), out id) && id >= nextId)
				nextId = id + 1;
			foreach (XmlNode c in e.ChildNodes)
				CollectIds(c, ref nextId);
		}

		void ReadNode(XmlNode n, ref int nextId, IEnumerator<int> ids) {
			switch (n.NodeType) {
				case XmlNodeType.Text:
				case XmlNodeType.CDATA:
				case XmlNodeType.Whitespace:
				case XmlNodeType.SignificantWhitespace:
					AddToken(n.Value);
					return;
				case XmlNodeType.EntityReference:
					AddToken(n.InnerText);
					return;
				case XmlNodeType.Element:
					break;
				default:
					return;
			}
			XmlElement e = (XmlElement)n;
			string idText = e.HasAttribute("id") ? e.GetAttribute("id") : e.GetAttribute("rid");
			int id;
			bool hasId = int.TryParse(idText, out id);
			switch (e.LocalName) {
				case "g":
				case "mrk": {
						if (!hasId)
							id = nextId++;
						string open = StartTag(e);
						string close = "</" + e.Name + ">";
						if (!e.HasChildNodes && e.IsEmpty) {
							AddToken(new TagToken(id, TagType.Empty, ElementXml(e), ElementXml(e)));
							return;
						}
						AddToken(new TagToken(id, TagType.Open, open, open));
						foreach (XmlNode c in e.ChildNodes)
							ReadNode(c, ref nextId, ids);
						AddToken(new TagToken(id, TagType.Close, close, close));
						return;
					}
				case "x":
				case "bx":
				case "ex":
					if (!hasId)
						id = nextId++;
					AddToken(new TagToken(id, e.LocalName == "x" ? TagType.Empty : e.LocalName == "bx" ? TagType.Open : TagType.Close, ElementXml(e), ElementXml(e)));
					return;
				case "bpt":
				case "ept":
				case "ph":
				case "it": {
						if (!hasId)
							id = nextId++;
						TagType type = e.LocalName == "bpt" ? TagType.Open
							: e.LocalName == "ept" ? TagType.Close
							: e.LocalName == "ph" ? TagType.Empty2
							: e.GetAttribute("pos") == "close" ? TagType.Close : TagType.Open;
						AddToken(new TagToken(id, type, ElementXml(e), e.InnerText));
						return;
					}
			}
			// Any other element is native code: wrap it.
			int nid = ids.MoveNext() ? ids.Current : nextId++;
			if (!e.HasChildNodes) {
				AddToken(new TagToken(nid, TagType.Empty2, string.Format("<ph id=\"{0}\">{1}</ph>", nid, Escape(ElementXml(e))), ElementXml(e)));
				return;
			}
			string nopen = StartTag(e);
			string nclose = "</" + e.Name + ">";
			AddToken(new TagToken(nid, TagType.Open, string.Format("<bpt id=\"{0}\">{1}</bpt>", nid, Escape(nopen)), nopen));
			foreach (XmlNode c in e.ChildNodes)
				ReadNode(c, ref nextId, ids);
			AddToken(new TagToken(nid, TagType.Close, string.Format("<ept id=\"{0}\">{1}</ept>", nid, Escape(nclose)), nclose));
		}

		static string StartTag(XmlElement e) {
			StringBuilder sb = new StringBuilder("<" + e.Name);
			foreach (XmlAttribute a in e.Attributes)
				if (a.Name != "xmlns" && a.Prefix != "xmlns")
					sb.AppendFormat(" {0}=\"{1}\"", a.Name, SecurityElement.Escape(a.Value));
			return sb.Append(">").ToString();
		}

		/// <summary>The element as written in a segment, without the namespace declarations it inherits.</summary>
		static string ElementXml(XmlElement e) {
			string start = StartTag(e);
			if (!e.HasChildNodes)
				return start.Substring(0, start.Length - 1) + "/>";
			return start + Escape(e.InnerText) + "</" + e.Name + ">";
		}

		static string Escape(string s) {
			return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
		}

		void AddToken(object t) {
			string s = t as string;
			if (s != null) {
				if (s.Length == 0)
					return;
				if (mTokens.Count > 0 && mTokens[mTokens.Count - 1] is string) {
					mTokens[mTokens.Count - 1] = (string)mTokens[mTokens.Count - 1] + s;
					return;
				}
			}
			mTokens.Add(t);
		}

		string Join(Func<TagToken, string> tag, Func<string, string> text) {
			StringBuilder sb = new StringBuilder();
			foreach (object t in mTokens)
				sb.Append(t is string ? text((string)t) : tag((TagToken)t));
			return sb.ToString();
		}

		/// <summary>The text runs (strings) and tags (TagToken) in order.</summary>
		public IEnumerable<object> Tokens {
			get { return mTokens; }
		}

		public IList<ITagToken> Tags {
			get { return mTokens.OfType<ITagToken>().ToList(); }
		}

		public string DisplayString {
			get { return Join(t => string.Empty, s => s); }
		}

		public string XliffString {
			get { return Join(t => t.Xliff, Escape); }
		}

		public string TaggedString {
			get { return Join(t => t.Native, Escape); }
		}

		public string TmxString {
			get {
				return Join(t => {
					if (t.Xliff.StartsWith("<bpt") || t.Xliff.StartsWith("<ept") || t.Xliff.StartsWith("<ph") || t.Xliff.StartsWith("<it"))
						return t.Xliff;
					string code = Escape(t.Xliff);
					switch (t.Type) {
						case TagType.Open: return string.Format("<bpt i=\"{0}\">{1}</bpt>", t.ID, code);
						case TagType.Close: return string.Format("<ept i=\"{0}\">{1}</ept>", t.ID, code);
					}
					return string.Format("<ph>{0}</ph>", code);
				}, Escape);
			}
		}

		public string ComparisonString {
			get { return Join(t => "\u0001" + t.ID + "\u0002", s => s); }
		}

		public bool IsEmpty {
			get { return mTokens.Count == 0; }
		}

		public int Length {
			get { return DisplayString.Length; }
		}

		public bool IsWellFormed {
			get {
				Stack<int> open = new Stack<int>();
				foreach (TagToken t in mTokens.OfType<TagToken>()) {
					if (t.Type == TagType.Open)
						open.Push(t.ID);
					else if (t.Type == TagType.Close) {
						if (open.Count == 0 || open.Pop() != t.ID)
							return false;
					}
				}
				return open.Count == 0;
			}
		}

		static IEnumerable<string> TagKeys(ITokenizedString s) {
			TokenizedString ts = s as TokenizedString;
			if (ts == null)
				return Enumerable.Empty<string>();
			return ts.mTokens.OfType<TagToken>().Select(t => t.ID + ":" + t.Type).OrderBy(k => k, StringComparer.Ordinal);
		}

		public bool MatchesTagsWith(ITokenizedString other) {
			return TagKeys(this).SequenceEqual(TagKeys(other));
		}

		/// <summary>
		/// A tag belongs to the part whose text follows it; tags after the last character belong
		/// to the part that ends the string.
		/// </summary>
		public ITokenizedString Substring(int start, int length) {
			int end = start + length;
			int total = Length;
			int pos = 0;
			List<object> result = new List<object>();
			foreach (object t in mTokens) {
				string s = t as string;
				if (s == null) {
					if ((pos >= start && pos < end) || (pos == end && end == total))
						result.Add(t);
					continue;
				}
				int from = Math.Max(start, pos);
				int to = Math.Min(end, pos + s.Length);
				if (to > from)
					result.Add(s.Substring(from - pos, to - from));
				pos += s.Length;
			}
			return new TokenizedString(result);
		}

		public ITokenizedString Append(ITokenizedString other) {
			TokenizedString o = other as TokenizedString;
			IEnumerable<object> tail = o != null ? o.mTokens : (other == null ? Enumerable.Empty<object>() : new object[] { other.DisplayString });
			return new TokenizedString(mTokens.Concat(tail));
		}

		public override bool Equals(object obj) {
			ITokenizedString o = obj as ITokenizedString;
			return o != null && o.XliffString == XliffString;
		}

		public override int GetHashCode() {
			return XliffString.GetHashCode();
		}

		public override string ToString() {
			return DisplayString;
		}
	}
}
