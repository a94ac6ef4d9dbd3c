using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.LingoTermbaseKit {
	/// <summary>A termbase: its database and the adding of term pairs to it.</summary>
	public interface ITermbase {
		IDatabaseWrapper DatabaseWrapper { get; }
		/// <summary>Adds a term and its translation as one entry.</summary>
		void Add(TermbaseTerm term1, TermbaseTerm term2);
	}

	/// <summary>A termbase file (.litdb).</summary>
	public class Termbase : ITermbase, IDisposable {
		public const string Extension = "litdb";

		LingoTermbaseDatabaseWrapper mWrapper;

		/// <summary>Opens the termbase file, making an empty one when it does not exist.</summary>
		public Termbase(IUrl url) {
			mWrapper = new LingoTermbaseDatabaseWrapper(url);
			mWrapper.Connect();
		}

		public IUrl Url {
			get { return mWrapper.SourceUrl; }
		}

		public string Name {
			get { return Url.NameWithoutExtension; }
		}

		public IDatabaseWrapper DatabaseWrapper {
			get { return mWrapper; }
		}

		public LingoTermbaseDatabaseWrapper TermbaseDatabaseWrapper {
			get { return mWrapper; }
		}

		/// <summary>
		/// When an entry already holds the first term (any case), the second is added to it unless
		/// it is there already; else a new entry holds both.
		/// </summary>
		public void Add(TermbaseTerm term1, TermbaseTerm term2) {
			XmlElement entry = mWrapper.FindEntry(term1.Language, term1.Text);
			if (entry == null) {
				XmlDocument doc = Tbx.CreateDocument(term1.Language);
				entry = (XmlElement)Tbx.GetBody(doc).AppendChild(doc.CreateElement("termEntry"));
				entry.SetAttribute("id", LingoTermbaseDatabaseWrapper.NewEntryId());
				Tbx.AddTerm(Tbx.AquireLangSet(entry, term1.Language), term1);
			} else {
				XmlElement langSet = Tbx.LangSets(entry).FirstOrDefault(l => l.GetAttribute(Tbx.XmlLang) == term2.Language);
				if (langSet != null && Tbx.Terms(langSet).Any(t => string.Equals(t.InnerText, term2.Text, StringComparison.OrdinalIgnoreCase)))
					return;
			}
			Tbx.AddTerm(Tbx.AquireLangSet(entry, term2.Language), term2);
			entry.SetTbxEditDate(DateTime.Now);
			mWrapper.Store(entry);
		}

		/// <summary>The entries of the termbase with a term in the text; see SearchInTermbases.</summary>
		public IEnumerable<KeyValuePair<string, ITermbaseEntry>> Lookup(string text) {
			var seen = new HashSet<string>();
			foreach (TermbaseHit hit in mWrapper.Lookup(text)) {
				TermbaseEntry result = new TermbaseEntry(hit.Entry.GetAttribute("id"));
				if (!seen.Add(hit.Term.ToLowerInvariant() + "\n" + result.Id))
					continue;
				foreach (XmlElement langSet in Tbx.LangSets(hit.Entry)) {
					string language = langSet.GetAttribute(Tbx.XmlLang);
					if (language == hit.Language)
						continue;
					foreach (XmlElement term in Tbx.Terms(langSet)) {
						if (term.InnerText.Length > 0)
							result.Terms.Add(new TermbaseTerm(language, term.InnerText, Tbx.GetContext(term)));
					}
				}
				if (result.Terms.Count > 0)
					yield return new KeyValuePair<string, ITermbaseEntry>(hit.Term, result);
			}
		}

		/// <summary>Adds the entries of a TBX file; returns how many.</summary>
		public int ImportTbx(IUrl file) {
			XmlDocument doc = new XmlDocument();
			doc.Load(file.ToFileSystemPath());
			if (doc.DocumentElement == null || doc.DocumentElement.LocalName != "martif" || Tbx.GetBody(doc) == null)
				throw new ApplicationException(string.Format("{0} is not a TBX file.", file.Name));
			return mWrapper.Upload(doc);
		}

		/// <summary>Writes every entry to a TBX-Basic file; returns how many.</summary>
		public int ExportTbx(IUrl file) {
			XmlDocument doc = mWrapper.ReadAll();
			doc.Save(file.ToFileSystemPath());
			return Tbx.TermEntries(doc).Count();
		}

		public void Dispose() {
			mWrapper.Dispose();
		}
	}
}
