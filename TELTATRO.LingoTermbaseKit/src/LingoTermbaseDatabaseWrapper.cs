using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.SqlKit;
using TELTATRO.XmlKit;

namespace TELTATRO.LingoTermbaseKit {
	/// <summary>
	/// A termbase file (.litdb). Each entry is kept whole as its TBX termEntry; its terms are kept
	/// beside it, folded to lower case, for searching and for looking them up in a text.
	/// </summary>
	public class LingoTermbaseDatabaseWrapper : DatabaseWrapper {
		public const string TermbaseSchema =
			"CREATE TABLE [Entries] ([id] TEXT PRIMARY KEY, [Entry] TEXT NOT NULL, [ModificationTime] TEXT NOT NULL);"
			+ "CREATE TABLE [Terms] ([entry_id] TEXT NOT NULL, [Language] TEXT NOT NULL, [TermText] TEXT NOT NULL, [Folded] TEXT NOT NULL);"
			+ "CREATE INDEX [TermsEntry] ON [Terms] ([entry_id]);"
			+ "CREATE INDEX [TermsFolded] ON [Terms] ([Folded]);";

		public LingoTermbaseDatabaseWrapper(IUrl url)
			: base(null, url) {
			Schema = TermbaseSchema;
		}

		static string Fold(string text) {
			return (text ?? string.Empty).ToLowerInvariant();
		}

		/// <summary>
		/// The entries with a term that matches the filter ('*' for any text), as TBX; at most
		/// MaxSearchCount of them. LastFullCount is the number of all that match when ComputeFullCount.
		/// </summary>
		public override XmlDocument Search(string filter) {
			string pattern = Fold(string.IsNullOrEmpty(filter) ? "*" : filter).Replace('*', '%');
			const string where = " WHERE e.[id] IN (SELECT [entry_id] FROM [Terms] WHERE [Folded] LIKE @filter)";
			XmlDocument doc = ReadEntries("SELECT e.[id], e.[Entry] FROM [Entries] AS e" + where + " ORDER BY e.[rowid] LIMIT @count",
				pattern, MaxSearchCount);
			if (ComputeFullCount) {
				using (DbCommand command = CreateCommand("SELECT COUNT(*) FROM [Entries] AS e" + where, Connection)) {
					AddWithValue(command, "filter", pattern);
					LastFullCount = Convert.ToInt32(command.ExecuteScalar());
				}
			} else {
				LastFullCount = Tbx.TermEntries(doc).Count();
			}
			return doc;
		}

		/// <summary>Every entry, as TBX.</summary>
		public XmlDocument ReadAll() {
			return ReadEntries("SELECT e.[id], e.[Entry] FROM [Entries] AS e ORDER BY e.[rowid]", null, 0);
		}

		XmlDocument ReadEntries(string sql, string pattern, int count) {
			XmlDocument doc = Tbx.CreateDocument(null);
			XmlNode body = Tbx.GetBody(doc);
			using (DbCommand command = CreateCommand(sql, Connection)) {
				if (pattern != null) {
					AddWithValue(command, "filter", pattern);
					AddWithValue(command, "count", count);
				}
				using (DbDataReader reader = command.ExecuteReader()) {
					while (reader.Read())
						body.AppendChild(ReadEntry(doc, reader.GetString(1)));
				}
			}
			XmlElement first = Tbx.TermEntries(doc).SelectMany(e => Tbx.LangSets(e)).FirstOrDefault();
			if (first != null)
				doc.DocumentElement.SetAttribute(Tbx.XmlLang, first.GetAttribute(Tbx.XmlLang));
			return doc;
		}

		static XmlNode ReadEntry(XmlDocument doc, string xml) {
			XmlDocumentFragment fragment = doc.CreateDocumentFragment();
			fragment.InnerXml = xml;
			return fragment.FirstChild;
		}

		/// <summary>
		/// Writes the termEntry elements of a TBX document: those marked Deleted are removed, the
		/// others stored under their id, replacing what was there. An entry without an id, or with
		/// the grid's "neweid" one, gets a new id. Returns how many entries were written or removed.
		/// </summary>
		public override int Upload(XmlDocument doc) {
			int count = 0;
			using (DbTransaction transaction = Connection.BeginTransaction()) {
				foreach (XmlElement entry in Tbx.TermEntries(doc).ToList()) {
					if (XmlNodeWrapper.GetAttributeBool(entry, "Deleted", false))
						Delete(entry.GetAttribute("id"));
					else
						Store(entry);
					count++;
				}
				transaction.Commit();
			}
			return count;
		}

		public static string NewEntryId() {
			return "eid-" + Guid.NewGuid().ToString("D");
		}

		void Delete(string id) {
			foreach (string table in new[] { "DELETE FROM [Terms] WHERE [entry_id]=@id", "DELETE FROM [Entries] WHERE [id]=@id" }) {
				using (DbCommand command = CreateCommand(table, Connection)) {
					AddWithValue(command, "id", id);
					command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>Stores one termEntry and the terms it holds.</summary>
		public void Store(XmlElement entry) {
			string id = entry.GetAttribute("id");
			if (string.IsNullOrEmpty(id) || id.StartsWith("neweid")) {
				id = NewEntryId();
				entry.SetAttribute("id", id);
			}
			Delete(id);
			using (DbCommand command = CreateCommand("INSERT INTO [Entries] ([id],[Entry],[ModificationTime]) VALUES (@id,@entry,@time)", Connection)) {
				AddWithValue(command, "id", id);
				AddWithValue(command, "entry", entry.OuterXml);
				AddWithValue(command, "time", DateTime.UtcNow);
				command.ExecuteNonQuery();
			}
			foreach (XmlElement langSet in Tbx.LangSets(entry)) {
				foreach (XmlElement term in Tbx.Terms(langSet)) {
					using (DbCommand command = CreateCommand("INSERT INTO [Terms] ([entry_id],[Language],[TermText],[Folded]) VALUES (@id,@language,@text,@folded)", Connection)) {
						AddWithValue(command, "id", id);
						AddWithValue(command, "language", langSet.GetAttribute(Tbx.XmlLang));
						AddWithValue(command, "text", term.InnerText);
						AddWithValue(command, "folded", Fold(term.InnerText));
						command.ExecuteNonQuery();
					}
				}
			}
		}

		/// <summary>The entry holding the term in the language (any case), else null.</summary>
		public XmlElement FindEntry(string language, string text) {
			using (DbCommand command = CreateCommand("SELECT e.[Entry] FROM [Terms] AS t INNER JOIN [Entries] AS e ON e.[id]=t.[entry_id]"
				+ " WHERE t.[Language]=@language AND t.[Folded]=@folded ORDER BY e.[rowid] LIMIT 1", Connection)) {
				AddWithValue(command, "language", language);
				AddWithValue(command, "folded", Fold(text));
				object xml = command.ExecuteScalar();
				if (xml == null || xml is DBNull)
					return null;
				XmlDocument doc = Tbx.CreateDocument(null);
				return (XmlElement)Tbx.GetBody(doc).AppendChild(ReadEntry(doc, (string)xml));
			}
		}

		/// <summary>
		/// The terms that occur in the text (any case, also inside a longer word), longest first,
		/// each with its language and the entry that holds it. Empty terms are never found.
		/// </summary>
		public IList<TermbaseHit> Lookup(string text) {
			var hits = new List<TermbaseHit>();
			if (string.IsNullOrEmpty(text))
				return hits;
			using (DbCommand command = CreateCommand("SELECT t.[TermText], t.[Language], e.[Entry] FROM [Terms] AS t INNER JOIN [Entries] AS e ON e.[id]=t.[entry_id]"
				+ " WHERE t.[Folded]<>'' AND instr(@text, t.[Folded])>0 ORDER BY length(t.[Folded]) DESC, e.[rowid]", Connection)) {
				AddWithValue(command, "text", Fold(text));
				XmlDocument doc = Tbx.CreateDocument(null);
				using (DbDataReader reader = command.ExecuteReader()) {
					while (reader.Read())
						hits.Add(new TermbaseHit(reader.GetString(0), reader.GetString(1), (XmlElement)ReadEntry(doc, reader.GetString(2))));
				}
			}
			return hits;
		}
	}

	/// <summary>A term found in a text, with the entry that holds it.</summary>
	public class TermbaseHit {
		public TermbaseHit(string term, string language, XmlElement entry) {
			Term = term;
			Language = language;
			Entry = entry;
		}

		public string Term { get; private set; }
		public string Language { get; private set; }
		public XmlElement Entry { get; private set; }
	}
}
