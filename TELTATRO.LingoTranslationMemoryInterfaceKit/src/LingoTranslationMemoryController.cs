using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.Net3CoreKit;
using TELTATRO.TextUtilitiesKit;

namespace TELTATRO.LingoTranslationMemoryInterfaceKit {
	/// <summary>
	/// Lingo's own translation memory: a database file (.lidb). Its calls may come from several
	/// threads (the suggestion workers); they take the connection one at a time.
	/// </summary>
	public class LingoTranslationMemoryController : TranslationMemoryController {
		readonly LingoTranslationMemoryDatabaseWrapper mWrapper;
		readonly FuzzyMatcher mMatcher = new FuzzyMatcher();
		UserAgent mUA = new UserAgent();

		public LingoTranslationMemoryController(IUrl url) : base(url) {
			mWrapper = new LingoTranslationMemoryDatabaseWrapper(url);
		}

		public override IDatabaseWrapper DatabaseWrapper {
			get { return mWrapper; }
		}

		/// <summary>Opens the file, making a new memory of it when it does not exist; false (and LastException) when that fails.</summary>
		public bool TryConnect() {
			return Run(() => { mWrapper.Connect(); return true; }, false);
		}

		public void Close() {
			lock (mWrapper.SyncRoot)
				mWrapper.Close();
		}

		T Run<T>(Func<T> action, T failed) {
			lock (mWrapper.SyncRoot) {
				try {
					mWrapper.Connect();
					T result = action();
					LastException = null;
					return result;
				} catch (Exception e) when (e is DbException || e is ApplicationException || e is System.IO.IOException || e is XmlException || e is UnauthorizedAccessException) {
					LastException = e;
					return failed;
				}
			}
		}

		public override int SuggestionThreshold {
			get {
				int value;
				return int.TryParse(Run(() => mWrapper.GetSetting("SuggestionThreshold", "70"), "70"), out value) ? value : 70;
			}
			set { Run(() => { mWrapper.SetSetting("SuggestionThreshold", value.ToString()); return true; }, false); }
		}

		int MaxSuggestions {
			get {
				int value;
				return int.TryParse(mWrapper.GetSetting("MaxSuggestions", "10"), out value) ? value : 10;
			}
		}

		public int SchemaVersion {
			get { return Run(() => mWrapper.GetSchemaVersion(), 0); }
		}

		public bool UpdateSchema() {
			return Run(() => { mWrapper.UpdateSchema(); return true; }, false);
		}

		public IEnumerable<LanguagePair> GetLanguagePairs() {
			return Run(() => mWrapper.GetLanguagePairs(), Enumerable.Empty<LanguagePair>());
		}

		/// <summary>
		/// The entries whose source matches the segment at SuggestionThreshold percent or more,
		/// best first (the newer first among equals), at most MaxSuggestions. Entries stored the
		/// other way round serve too.
		/// </summary>
		public override IList<ITranslationSuggestion> Suggest(string sourceLanguage, ITokenizedString segment, string targetLanguage) {
			if (segment == null || segment.IsEmpty)
				return new List<ITranslationSuggestion>();
			return Run(() => {
				int threshold = Math.Max(SuggestionThresholdUnlocked, 1);
				int length = segment.Length;
				// A match of threshold percent needs a length within threshold percent; tags and
				// folded white space get a few characters of leeway.
				int min = (int)Math.Floor(length * threshold / 100.0) - 4;
				int max = (int)Math.Ceiling(length * 100.0 / threshold) + 4;
				return (IList<ITranslationSuggestion>)mWrapper.FindCandidates(sourceLanguage, targetLanguage, min, max)
					.Select(e => new { Entry = e, Source = TokenizedString.CreateFromXliff(e.Source) })
					.Select(a => new { a.Entry, a.Source, Rank = mMatcher.MatchSegment(segment, a.Source) })
					.Where(a => a.Rank >= threshold)
					.OrderByDescending(a => a.Rank).ThenByDescending(a => a.Entry.ChangeDate)
					.Select(a => (ITranslationSuggestion)new TranslationSuggestion(a.Source, TokenizedString.CreateFromXliff(a.Entry.Target), a.Rank))
					.Distinct().Take(MaxSuggestions).ToList();
			}, new List<ITranslationSuggestion>());
		}

		int SuggestionThresholdUnlocked {
			get {
				int value;
				return int.TryParse(mWrapper.GetSetting("SuggestionThreshold", "70"), out value) ? value : 70;
			}
		}

		/// <summary>
		/// Stores the pair. A source the memory has: same translation, Duplicate; a translation
		/// that differs in tags only is corrected (Corrected); another translation is replaced
		/// with Force (Replaced), kept with Default (Conflict), and with ShowDialog as the user
		/// says. A source the memory has with other tags and the same translation text is
		/// corrected to the uploaded markup. Anything else is added (New).
		/// </summary>
		public override IUploadInfo Upload(string sourceLanguage, ITranslationSuggestion translation, string targetLanguage, OverwriteMode mode) {
			ITokenizedString source = translation.SourceSegment;
			ITokenizedString target = translation.TargetSegment;
			if (source == null || target == null || source.IsEmpty || target.IsEmpty || string.IsNullOrEmpty(sourceLanguage) || string.IsNullOrEmpty(targetLanguage))
				return new UploadInfo(UploadStatus.Failed, target);
			IList<TranslationMemoryEntry> same = Run(() => mWrapper.FindBySourceText(sourceLanguage, targetLanguage, source.DisplayString), null);
			if (same == null)
				return new UploadInfo(UploadStatus.Failed, target);
			TranslationMemoryEntry exact = same.FirstOrDefault(e => e.Source == source.XliffString);
			UploadStatus status;
			ITokenizedString old;
			if (exact != null) {
				old = TokenizedString.CreateFromXliff(exact.Target);
				if (exact.Target == target.XliffString)
					return new UploadInfo(UploadStatus.Duplicate, old);
				if (old.DisplayString == target.DisplayString)
					status = UploadStatus.Corrected;
				else if (mode == OverwriteMode.Force)
					status = UploadStatus.Replaced;
				else if (mode == OverwriteMode.ShowDialog && AskToReplace(source, old, target))
					status = UploadStatus.Replaced;
				else
					return new UploadInfo(UploadStatus.Conflict, old);
			} else {
				TranslationMemoryEntry retagged = same.FirstOrDefault(e => TokenizedString.CreateFromXliff(e.Target).DisplayString == target.DisplayString);
				if (retagged != null) {
					old = TokenizedString.CreateFromXliff(retagged.Target);
					status = UploadStatus.Corrected;
					bool done = Run(() => mWrapper.Update(retagged.Id, sourceLanguage, targetLanguage, source, target), false);
					return new UploadInfo(done ? status : UploadStatus.Failed, old);
				}
				old = target;
				status = UploadStatus.New;
			}
			long id = Run(() => mWrapper.Store(sourceLanguage, targetLanguage, source, target, null, null), -1L);
			return new UploadInfo(id < 0 ? UploadStatus.Failed : status, old);
		}

		bool AskToReplace(ITokenizedString source, ITokenizedString old, ITokenizedString target) {
			mUA.Format("The translation memory translates \"{0}\" as \"{1}\".\nReplace that with \"{2}\"?", source.DisplayString, old.DisplayString, target.DisplayString);
			return mUA.ConfirmYesNo();
		}

		public override void Delete(IEnumerable<ITranslationSuggestion> translations) {
			Run(() => {
				using (DbTransaction transaction = mWrapper.Connection.BeginTransaction()) {
					foreach (ITranslationSuggestion t in translations)
						mWrapper.Delete(t.SourceSegment, t.TargetSegment);
					transaction.Commit();
				}
				return true;
			}, false);
		}

		#region TMX
		/// <summary>Writes every entry to a TMX file; returns how many.</summary>
		public int ExportTmx(IUrl file) {
			return Run(() => {
				bool computed = mWrapper.ComputeFullCount;
				mWrapper.ComputeFullCount = false;
				try {
					XmlDocument doc = mWrapper.Search(null, null, null, 0, int.MaxValue);
					foreach (XmlElement tu in doc.DocumentElement["body"].ChildNodes)
						tu.RemoveAttribute("tuid");
					// Kept as it is: indenting would put white space into the segments.
					doc.PreserveWhitespace = true;
					doc.InsertBefore(doc.CreateXmlDeclaration("1.0", "utf-8", null), doc.DocumentElement);
					doc.Save(file.ToFileSystemPath());
					return doc.DocumentElement["body"].ChildNodes.Count;
				} finally {
					mWrapper.ComputeFullCount = computed;
				}
			}, -1);
		}

		/// <summary>
		/// Adds the translation units of a TMX file: each variant besides the source one (the
		/// tu's srclang, else the header's) makes a pair, which replaces the memory's translation
		/// of that source. Returns how many pairs were stored, -1 on failure (LastException).
		/// </summary>
		public int ImportTmx(IUrl file) {
			return Run(() => {
				XmlDocument doc = new XmlDocument();
				doc.PreserveWhitespace = true;
				doc.Load(file.ToFileSystemPath());
				XmlElement header = doc.DocumentElement["header"];
				XmlElement body = doc.DocumentElement["body"];
				if (body == null)
					throw new XmlException("The file is not a TMX document: it has no body.");
				string headerSource = header == null ? null : header.GetAttribute("srclang");
				int count = 0;
				using (DbTransaction transaction = mWrapper.Connection.BeginTransaction()) {
					foreach (XmlElement tu in body.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "tu")) {
						TranslationUnitVariant source, first;
						if (!LingoTranslationMemoryDatabaseWrapper.SplitUnit(tu, headerSource, out source, out first))
							continue;
						TranslationUnit unit = new TranslationUnit(tu);
						for (int i = 0; i < unit.Count; i++) {
							TranslationUnitVariant target = unit[i];
							if (target.Root == source.Root || string.IsNullOrEmpty(target.Language) || target.TokenizedString.IsEmpty)
								continue;
							mWrapper.Store(source.Language, target.Language, source.TokenizedString, target.TokenizedString,
								tu.GetAttribute("creationdate").FromTmx8601(), tu.GetAttribute("changedate").FromTmx8601());
							count++;
						}
					}
					transaction.Commit();
				}
				return count;
			}, -1);
		}
		#endregion
	}
}
