using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.LingoTermbaseKit {
	/// <summary>
	/// TBX-Basic, the form in which termbases are searched, edited, imported and exported: a
	/// martif document whose body holds termEntry elements, each with one langSet per language
	/// holding tig elements (a term and its context).
	/// </summary>
	public static class Tbx {
		public const string XmlLang = "xml:lang";

		/// <summary>An empty TBX-Basic document.</summary>
		public static XmlDocument CreateDocument(string language) {
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?>"
				+ "<martif type=\"TBX-Basic\"><martifHeader><fileDesc><sourceDesc><p>Lingo termbase</p></sourceDesc></fileDesc>"
				+ "<encodingDesc><p type=\"XCSURI\">TBXBasicXCSV02.xcs</p></encodingDesc></martifHeader><text><body/></text></martif>");
			doc.DocumentElement.SetAttribute(XmlLang, string.IsNullOrEmpty(language) ? "en" : language);
			return doc;
		}

		public static XmlNode GetBody(XmlDocument doc) {
			return doc.DocumentElement == null ? null : doc.DocumentElement.LookupDecendant("body");
		}

		public static IEnumerable<XmlElement> TermEntries(XmlDocument doc) {
			XmlNode body = GetBody(doc);
			if (body == null)
				return Enumerable.Empty<XmlElement>();
			return body.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "termEntry");
		}

		public static IEnumerable<XmlElement> LangSets(XmlNode termEntry) {
			return termEntry.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "langSet");
		}

		/// <summary>The term elements of a langSet, in tig or ntig/termGrp.</summary>
		public static IEnumerable<XmlElement> Terms(XmlNode langSet) {
			return ((XmlElement)langSet).GetElementsByTagName("*").OfType<XmlElement>().Where(e => e.LocalName == "term");
		}

		/// <summary>The context of a term: the descrip of type "context" beside it, else that of its langSet.</summary>
		public static string GetContext(XmlElement term) {
			for (XmlNode n = term.ParentNode; n != null && n.LocalName != "termEntry"; n = n.ParentNode) {
				XmlElement context = n.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "descrip" && e.GetAttribute("type") == "context");
				if (context != null)
					return context.InnerText;
			}
			return string.Empty;
		}

		/// <summary>Adds a tig with the term and its context to the langSet.</summary>
		public static XmlElement AddTerm(XmlNode langSet, TermbaseTerm term) {
			XmlDocument doc = langSet.OwnerDocument;
			XmlElement tig = doc.CreateElement("tig");
			tig.AppendChild(doc.CreateElement("term")).InnerText = term.Text ?? string.Empty;
			if (!string.IsNullOrEmpty(term.Context)) {
				XmlElement descrip = doc.CreateElement("descrip");
				descrip.SetAttribute("type", "context");
				descrip.InnerText = term.Context;
				tig.AppendChild(descrip);
			}
			langSet.AppendChild(tig);
			return tig;
		}

		/// <summary>The langSet of the language, made when the entry has none.</summary>
		public static XmlElement AquireLangSet(XmlNode termEntry, string language) {
			XmlElement langSet = LangSets(termEntry).FirstOrDefault(e => e.GetAttribute(XmlLang) == language);
			if (langSet == null) {
				langSet = termEntry.OwnerDocument.CreateElement("langSet");
				langSet.SetAttribute(XmlLang, language);
				termEntry.AppendChild(langSet);
			}
			return langSet;
		}
	}

	/// <summary>What the termbase grid editor reads from the TBX of an entry.</summary>
	public static class TbxNodeExtensions {
		public static XmlLanguage GetTbxLanguage(this XmlNode langSet) {
			string code = XmlNodeWrapper.GetAttributeString(langSet, Tbx.XmlLang, string.Empty);
			return new XmlLanguage(code, XmlLanguageManager.Shared.GetName(code));
		}

		/// <summary>The terms of a langSet, separated by "; ".</summary>
		public static string GetTbxTermList(this XmlNode langSet) {
			return string.Join("; ", Tbx.Terms(langSet).Select(t => t.InnerText).ToArray());
		}

		/// <summary>The terms of the languages not excluded, as "German: Haus; Gebäude | French: maison".</summary>
		public static string ToTbxTermEntrySummary(this XmlNode termEntry, XmlLanguage[] exclude) {
			var parts = new List<string>();
			foreach (XmlElement langSet in Tbx.LangSets(termEntry)) {
				string code = langSet.GetAttribute(Tbx.XmlLang);
				if (exclude != null && exclude.Any(l => l != null && l.Code == code))
					continue;
				parts.Add(langSet.GetTbxLanguage().Language + ": " + langSet.GetTbxTermList());
			}
			return string.Join(" | ", parts.ToArray());
		}

		/// <summary>Records the entry's modification date (TBX-Basic transacGrp).</summary>
		public static void SetTbxEditDate(this XmlNode termEntry, DateTime date) {
			XmlDocument doc = termEntry.OwnerDocument;
			XmlElement group = termEntry.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "transacGrp"
				&& e.ChildNodes.OfType<XmlElement>().Any(t => t.LocalName == "transac" && t.InnerText == "modification"));
			if (group == null) {
				group = doc.CreateElement("transacGrp");
				XmlElement transac = doc.CreateElement("transac");
				transac.SetAttribute("type", "transactionType");
				transac.InnerText = "modification";
				group.AppendChild(transac);
				group.AppendChild(doc.CreateElement("date"));
				XmlNode firstLangSet = Tbx.LangSets(termEntry).FirstOrDefault();
				termEntry.InsertBefore(group, firstLangSet);
			}
			XmlNode dateNode = group.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "date") ?? group.AppendChild(doc.CreateElement("date"));
			dateNode.InnerText = date.ToString("yyyy-MM-dd");
		}
	}
}
