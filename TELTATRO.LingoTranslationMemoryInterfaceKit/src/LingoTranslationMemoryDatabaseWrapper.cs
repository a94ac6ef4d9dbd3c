using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.Net3CoreKit;
using TELTATRO.SqlKit;

namespace TELTATRO.LingoTranslationMemoryInterfaceKit {
	/// <summary>One entry of the memory: a source segment and its translation, stored as XLIFF inline content.</summary>
	public class TranslationMemoryEntry {
		public long Id;
		public string SourceLanguage;
		public string TargetLanguage;
		public string Source;
		public string Target;
		public DateTime CreationDate;
		public DateTime ChangeDate;
	}

	/// <summary>
	/// A translation memory database file (.lidb). A new file gets the schema and settings below.
	/// Segments are kept as XLIFF inline content with their plain text beside them for searching;
	/// language codes in lower case. Search answers with a TMX document whose tu elements carry
	/// the entry id as tuid; Upload writes such a document back.
	/// </summary>
	public class LingoTranslationMemoryDatabaseWrapper : DatabaseWrapper, IDatabaseWrapper {
		public const int SchemaVersion = 1;

		const string Tables =
			"CREATE TABLE IF NOT EXISTS [Settings] ([Name] TEXT PRIMARY KEY, [Value] TEXT);" +
			"CREATE TABLE IF NOT EXISTS [TranslationUnits] ([id] INTEGER PRIMARY KEY AUTOINCREMENT, " +
			"[SourceLanguage] TEXT NOT NULL, [TargetLanguage] TEXT NOT NULL, " +
			"[Source] TEXT NOT NULL, [SourceText] TEXT NOT NULL, [SourceLength] INTEGER NOT NULL, " +
			"[Target] TEXT NOT NULL, [TargetText] TEXT NOT NULL, [TargetLength] INTEGER NOT NULL, " +
			"[CreationDate] DATETIME NOT NULL, [ChangeDate] DATETIME NOT NULL);" +
			"CREATE UNIQUE INDEX IF NOT EXISTS [TranslationUnitsSource] ON [TranslationUnits] ([SourceLanguage], [TargetLanguage], [Source]);" +
			"CREATE INDEX IF NOT EXISTS [TranslationUnitsSourceLength] ON [TranslationUnits] ([SourceLanguage], [TargetLanguage], [SourceLength]);" +
			"CREATE INDEX IF NOT EXISTS [TranslationUnitsTargetLength] ON [TranslationUnits] ([TargetLanguage], [SourceLanguage], [TargetLength]);";

		/// <summary>The settings of a new memory; an update of the schema adds those it lacks.</summary>
		const string Settings =
			"INSERT OR IGNORE INTO [Settings] ([Name], [Value]) VALUES ('SuggestionThreshold', '70');" +
			"INSERT OR IGNORE INTO [Settings] ([Name], [Value]) VALUES ('MaxSuggestions', '10');" +
			"INSERT OR REPLACE INTO [Settings] ([Name], [Value]) VALUES ('SchemaVersion', '1');";

		const string Columns = "[id], [SourceLanguage], [TargetLanguage], [Source], [Target], [CreationDate], [ChangeDate]";

		public LingoTranslationMemoryDatabaseWrapper(IUrl databaseUrl) : base(null, databaseUrl) {
			Schema = Tables + Settings;
		}

		/// <summary>Callers on several threads share the connection one at a time through this.</summary>
		public readonly object SyncRoot = new object();

		public static string NormalizeLanguage(string code) {
			return code == null ? null : code.Trim().Replace('_', '-').ToLowerInvariant();
		}

		#region Settings and schema
		public string GetSetting(string name, string defaultValue) {
			using (DbCommand command = CreateCommand("SELECT [Value] FROM [Settings] WHERE [Name] = @name", Connection)) {
				AddWithValue(command, "name", name);
				object value = command.ExecuteScalar();
				return value == null || value is DBNull ? defaultValue : (string)value;
			}
		}

		public void SetSetting(string name, string value) {
			using (DbCommand command = CreateCommand("INSERT OR REPLACE INTO [Settings] ([Name], [Value]) VALUES (@name, @value)", Connection)) {
				AddWithValue(command, "name", name);
				AddWithValue(command, "value", value);
				command.ExecuteNonQuery();
			}
		}

		/// <summary>The schema version the file has; 0 for a database made without it.</summary>
		public int GetSchemaVersion() {
			using (DbCommand command = CreateCommand("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = 'Settings'", Connection)) {
				if (Convert.ToInt32(command.ExecuteScalar()) == 0)
					return 0;
			}
			int version;
			return int.TryParse(GetSetting("SchemaVersion", "0"), out version) ? version : 0;
		}

		/// <summary>Brings the file to this program's schema: adds what it lacks, keeps the entries.</summary>
		public void UpdateSchema() {
			using (DbTransaction transaction = Connection.BeginTransaction())
			using (DbCommand command = CreateCommand(Tables + Settings, Connection)) {
				command.ExecuteNonQuery();
				transaction.Commit();
			}
		}
		#endregion

		#region Entries
		static TranslationMemoryEntry ReadEntry(DbDataReader reader) {
			return new TranslationMemoryEntry {
				Id = reader.GetInt64(0),
				SourceLanguage = reader.GetString(1),
				TargetLanguage = reader.GetString(2),
				Source = reader.GetString(3),
				Target = reader.GetString(4),
				CreationDate = DateTime.SpecifyKind(reader.GetDateTime(5), DateTimeKind.Utc),
				ChangeDate = DateTime.SpecifyKind(reader.GetDateTime(6), DateTimeKind.Utc)
			};
		}

		List<TranslationMemoryEntry> ReadEntries(DbCommand command) {
			List<TranslationMemoryEntry> entries = new List<TranslationMemoryEntry>();
			using (DbDataReader reader = command.ExecuteReader()) {
				while (reader.Read())
					entries.Add(ReadEntry(reader));
			}
			return entries;
		}

		/// <summary>The entries of the language pair whose source has this plain text.</summary>
		public IList<TranslationMemoryEntry> FindBySourceText(string sourceLanguage, string targetLanguage, string sourceText) {
			using (DbCommand command = CreateCommand("SELECT " + Columns + " FROM [TranslationUnits] WHERE [SourceLanguage] = @src AND [TargetLanguage] = @tgt AND [SourceText] = @text", Connection)) {
				AddWithValue(command, "src", NormalizeLanguage(sourceLanguage));
				AddWithValue(command, "tgt", NormalizeLanguage(targetLanguage));
				AddWithValue(command, "text", sourceText);
				return ReadEntries(command);
			}
		}

		/// <summary>
		/// The entries that can translate a segment of sourceLanguage into targetLanguage and whose
		/// source length lies in the range: those stored for the pair, and those stored the other
		/// way round, turned to face the pair.
		/// </summary>
		public IList<TranslationMemoryEntry> FindCandidates(string sourceLanguage, string targetLanguage, int minLength, int maxLength) {
			string src = NormalizeLanguage(sourceLanguage);
			string tgt = NormalizeLanguage(targetLanguage);
			List<TranslationMemoryEntry> entries;
			using (DbCommand command = CreateCommand("SELECT " + Columns + " FROM [TranslationUnits] WHERE [SourceLanguage] = @src AND [TargetLanguage] = @tgt AND [SourceLength] BETWEEN @min AND @max", Connection)) {
				AddWithValue(command, "src", src);
				AddWithValue(command, "tgt", tgt);
				AddWithValue(command, "min", minLength);
				AddWithValue(command, "max", maxLength);
				entries = ReadEntries(command);
			}
			using (DbCommand command = CreateCommand("SELECT " + Columns + " FROM [TranslationUnits] WHERE [SourceLanguage] = @tgt AND [TargetLanguage] = @src AND [TargetLength] BETWEEN @min AND @max", Connection)) {
				AddWithValue(command, "src", src);
				AddWithValue(command, "tgt", tgt);
				AddWithValue(command, "min", minLength);
				AddWithValue(command, "max", maxLength);
				foreach (TranslationMemoryEntry e in ReadEntries(command)) {
					string s = e.Source;
					e.Source = e.Target;
					e.Target = s;
					e.SourceLanguage = src;
					e.TargetLanguage = tgt;
					entries.Add(e);
				}
			}
			return entries;
		}

		/// <summary>Adds the pair, or sets the translation of the source the pair already has; returns the entry id.</summary>
		public long Store(string sourceLanguage, string targetLanguage, ITokenizedString source, ITokenizedString target, DateTime? creationDate, DateTime? changeDate) {
			DateTime now = DateTime.UtcNow;
			using (DbCommand command = CreateCommand(
				"INSERT INTO [TranslationUnits] ([SourceLanguage], [TargetLanguage], [Source], [SourceText], [SourceLength], [Target], [TargetText], [TargetLength], [CreationDate], [ChangeDate]) " +
				"VALUES (@src, @tgt, @source, @sourceText, @sourceLength, @target, @targetText, @targetLength, @created, @changed) " +
				"ON CONFLICT ([SourceLanguage], [TargetLanguage], [Source]) DO UPDATE SET [Target] = excluded.[Target], [TargetText] = excluded.[TargetText], " +
				"[TargetLength] = excluded.[TargetLength], [ChangeDate] = excluded.[ChangeDate]", Connection)) {
				AddSegments(command, sourceLanguage, targetLanguage, source, target);
				AddWithValue(command, "created", creationDate ?? now);
				AddWithValue(command, "changed", changeDate ?? now);
				command.ExecuteNonQuery();
			}
			using (DbCommand command = CreateCommand("SELECT [id] FROM [TranslationUnits] WHERE [SourceLanguage] = @src AND [TargetLanguage] = @tgt AND [Source] = @source", Connection)) {
				AddWithValue(command, "src", NormalizeLanguage(sourceLanguage));
				AddWithValue(command, "tgt", NormalizeLanguage(targetLanguage));
				AddWithValue(command, "source", source.XliffString);
				return Convert.ToInt64(command.ExecuteScalar());
			}
		}

		/// <summary>Rewrites an entry; another entry of the same source in the pair gives way to it. False when there is no such entry or it is unchanged.</summary>
		public bool Update(long id, string sourceLanguage, string targetLanguage, ITokenizedString source, ITokenizedString target) {
			using (DbCommand command = CreateCommand(
				"UPDATE OR REPLACE [TranslationUnits] SET [SourceLanguage] = @src, [TargetLanguage] = @tgt, [Source] = @source, [SourceText] = @sourceText, [SourceLength] = @sourceLength, " +
				"[Target] = @target, [TargetText] = @targetText, [TargetLength] = @targetLength, [ChangeDate] = @changed " +
				"WHERE [id] = @id AND NOT ([SourceLanguage] = @src AND [TargetLanguage] = @tgt AND [Source] = @source AND [Target] = @target)", Connection)) {
				AddSegments(command, sourceLanguage, targetLanguage, source, target);
				AddWithValue(command, "changed", DateTime.UtcNow);
				AddWithValue(command, "id", id);
				return command.ExecuteNonQuery() > 0;
			}
		}

		void AddSegments(DbCommand command, string sourceLanguage, string targetLanguage, ITokenizedString source, ITokenizedString target) {
			AddWithValue(command, "src", NormalizeLanguage(sourceLanguage));
			AddWithValue(command, "tgt", NormalizeLanguage(targetLanguage));
			AddWithValue(command, "source", source.XliffString);
			AddWithValue(command, "sourceText", source.DisplayString);
			AddWithValue(command, "sourceLength", source.Length);
			AddWithValue(command, "target", target.XliffString);
			AddWithValue(command, "targetText", target.DisplayString);
			AddWithValue(command, "targetLength", target.Length);
		}

		public int Delete(long id) {
			using (DbCommand command = CreateCommand("DELETE FROM [TranslationUnits] WHERE [id] = @id", Connection)) {
				AddWithValue(command, "id", id);
				return command.ExecuteNonQuery();
			}
		}

		/// <summary>Deletes the entries of this source and translation, stored either way round.</summary>
		public int Delete(ITokenizedString source, ITokenizedString target) {
			using (DbCommand command = CreateCommand("DELETE FROM [TranslationUnits] WHERE ([Source] = @source AND [Target] = @target) OR ([Source] = @target AND [Target] = @source)", Connection)) {
				AddWithValue(command, "source", source.XliffString);
				AddWithValue(command, "target", target.XliffString);
				return command.ExecuteNonQuery();
			}
		}

		/// <summary>The language pairs the entries are stored in, sorted.</summary>
		public IEnumerable<LanguagePair> GetLanguagePairs() {
			List<LanguagePair> pairs = new List<LanguagePair>();
			using (DbCommand command = CreateCommand("SELECT DISTINCT [SourceLanguage], [TargetLanguage] FROM [TranslationUnits]", Connection))
			using (DbDataReader reader = command.ExecuteReader()) {
				while (reader.Read())
					pairs.Add(new LanguagePair(reader.GetString(0), reader.GetString(1)));
			}
			pairs.Sort();
			return pairs;
		}
		#endregion

		#region Search and upload as TMX
		/// <summary>A TMX document with its header and an empty body.</summary>
		public static XmlDocument CreateTmxDocument(string sourceLanguage) {
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<tmx version=\"1.4\"><header creationtool=\"Lingo\" creationtoolversion=\"1\" segtype=\"sentence\" o-tmf=\"lidb\" adminlang=\"en\" datatype=\"xml\"/><body/></tmx>");
			((XmlElement)doc.DocumentElement["header"]).SetAttribute("srclang", string.IsNullOrEmpty(sourceLanguage) ? "*all*" : sourceLanguage);
			((XmlElement)doc.DocumentElement["header"]).SetAttribute("creationdate", DateTime.UtcNow.ToTmx8601());
			return doc;
		}

		/// <summary>Appends the entry to the TMX body as a tu.</summary>
		public static XmlElement AppendTu(XmlElement body, TranslationMemoryEntry entry) {
			XmlDocument doc = body.OwnerDocument;
			XmlElement tu = doc.CreateElement("tu");
			tu.SetAttribute("tuid", entry.Id.ToString());
			tu.SetAttribute("srclang", entry.SourceLanguage);
			tu.SetAttribute("creationdate", entry.CreationDate.ToTmx8601());
			tu.SetAttribute("changedate", entry.ChangeDate.ToTmx8601());
			foreach (var side in new[] { new { Language = entry.SourceLanguage, Text = entry.Source }, new { Language = entry.TargetLanguage, Text = entry.Target } }) {
				XmlElement tuv = doc.CreateElement("tuv");
				XmlAttribute lang = doc.CreateAttribute("xml", "lang", "http://www.w3.org/XML/1998/namespace");
				lang.Value = side.Language;
				tuv.Attributes.Append(lang);
				XmlElement seg = doc.CreateElement("seg");
				Tmx.SetSegment(seg, TextUtilitiesKit.TokenizedString.CreateFromXliff(side.Text));
				tuv.AppendChild(seg);
				tu.AppendChild(tuv);
			}
			body.AppendChild(tu);
			return tu;
		}

		/// <summary>Every entry whose source or translation matches the filter ('*' for all), as TMX.</summary>
		public override XmlDocument Search(string filter) {
			return Search(filter, null, null, 0, MaxSearchCount);
		}

		/// <summary>
		/// A page of the entries of a language pair (null: any) whose source or translation matches
		/// the filter: '*' or nothing for all, '*' and '?' as wildcards, else text contained.
		/// LastFullCount is the number of all matching entries when ComputeFullCount is set.
		/// </summary>
		public XmlDocument Search(string filter, string sourceLanguage, string targetLanguage, int offset, int count) {
			string where = " WHERE 1 = 1";
			string pattern = ToLikePattern(filter);
			if (pattern != null)
				where += " AND ([SourceText] LIKE @filter ESCAPE '\\' OR [TargetText] LIKE @filter ESCAPE '\\')";
			if (sourceLanguage != null)
				where += " AND [SourceLanguage] = @src";
			if (targetLanguage != null)
				where += " AND [TargetLanguage] = @tgt";
			Action<DbCommand> addParameters = command => {
				if (pattern != null)
					AddWithValue(command, "filter", pattern);
				if (sourceLanguage != null)
					AddWithValue(command, "src", NormalizeLanguage(sourceLanguage));
				if (targetLanguage != null)
					AddWithValue(command, "tgt", NormalizeLanguage(targetLanguage));
			};
			XmlDocument doc = CreateTmxDocument(sourceLanguage);
			XmlElement body = doc.DocumentElement["body"];
			List<TranslationMemoryEntry> entries;
			using (DbCommand command = CreateCommand("SELECT " + Columns + " FROM [TranslationUnits]" + where + " ORDER BY [id] LIMIT @count OFFSET @offset", Connection)) {
				addParameters(command);
				AddWithValue(command, "count", count > 0 ? count : MaxSearchCount);
				AddWithValue(command, "offset", Math.Max(offset, 0));
				entries = ReadEntries(command);
			}
			foreach (TranslationMemoryEntry e in entries)
				AppendTu(body, e);
			if (ComputeFullCount) {
				using (DbCommand command = CreateCommand("SELECT COUNT(*) FROM [TranslationUnits]" + where, Connection)) {
					addParameters(command);
					LastFullCount = Convert.ToInt32(command.ExecuteScalar());
				}
			} else {
				LastFullCount = entries.Count;
			}
			return doc;
		}

		static string ToLikePattern(string filter) {
			if (string.IsNullOrEmpty(filter) || filter.Trim('*', '%').Length == 0)
				return null;
			string escaped = filter.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
			if (filter.IndexOf('*') < 0 && filter.IndexOf('?') < 0)
				return "%" + escaped + "%";
			return escaped.Replace('*', '%').Replace('?', '_');
		}

		/// <summary>
		/// Writes the tu elements of a TMX document: those marked Deleted="true" are removed,
		/// those with a tuid rewritten, others added (and given the tuid). The source variant is
		/// the one in the tu's srclang. Returns how many entries changed.
		/// </summary>
		public override int Upload(XmlDocument doc) {
			XmlElement body = doc.DocumentElement == null ? null : doc.DocumentElement["body"];
			if (body == null)
				return 0;
			int count = 0;
			using (DbTransaction transaction = Connection.BeginTransaction()) {
				foreach (XmlElement tu in body.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "tu").ToList()) {
					long id;
					bool hasId = long.TryParse(tu.GetAttribute("tuid"), out id);
					if (tu.GetAttribute("Deleted") == "true") {
						if (hasId)
							count += Delete(id);
						continue;
					}
					TranslationUnitVariant source, target;
					if (!SplitUnit(tu, null, out source, out target))
						continue;
					if (hasId) {
						if (Update(id, source.Language, target.Language, source.TokenizedString, target.TokenizedString))
							count++;
					} else {
						id = Store(source.Language, target.Language, source.TokenizedString, target.TokenizedString, null, null);
						tu.SetAttribute("tuid", id.ToString());
						count++;
					}
				}
				transaction.Commit();
			}
			return count;
		}

		/// <summary>
		/// The source variant (in the tu's srclang, else the header's, else the first) and the
		/// first other variant that has a language and text. False when the tu has no such pair.
		/// </summary>
		public static bool SplitUnit(XmlElement tu, string headerSourceLanguage, out TranslationUnitVariant source, out TranslationUnitVariant target) {
			TranslationUnit unit = new TranslationUnit(tu);
			string srclang = tu.HasAttribute("srclang") ? tu.GetAttribute("srclang") : headerSourceLanguage;
			source = null;
			target = null;
			for (int i = 0; i < unit.Count; i++)
				if (string.Equals(unit[i].Language, srclang, StringComparison.OrdinalIgnoreCase)) {
					source = unit[i];
					break;
				}
			if (source == null && unit.Count > 0)
				source = unit[0];
			for (int i = 0; i < unit.Count; i++)
				if (unit[i] != source && !string.IsNullOrEmpty(unit[i].Language) && !unit[i].TokenizedString.IsEmpty) {
					target = unit[i];
					break;
				}
			return source != null && target != null && !string.IsNullOrEmpty(source.Language) && !source.TokenizedString.IsEmpty;
		}
		#endregion
	}
}
