/*
 * PairLanguage wraps a language code with its full name from XmlLanguageManager. It sorts by that
 * name and then by code, and tests equality and hashes by code alone, ignoring case. LanguagePair
 * holds a source and a target PairLanguage, compares source first and then target, and shows as
 * "source name - target name". Since order uses names but equality uses codes, two codes with the
 * same name sort side by side yet are not equal.
 */
using System;

using TELTATRO.XmlKit;

namespace TELTATRO.LingoTranslationMemoryInterfaceKit {
	/// <summary>A language of a pair: ordered by name, equal by code (case is ignored).</summary>
	public class PairLanguage : XmlLanguage, IComparable<PairLanguage>, IComparable {
		public PairLanguage(string code) : base(code, XmlLanguageManager.Shared.GetFullName(code)) {
		}

		public int CompareTo(PairLanguage other) {
			// Any instance sorts after null.
			if (other == null)
				return 1;
			int c = string.Compare(Language, other.Language, StringComparison.OrdinalIgnoreCase);
			return c != 0 ? c : string.Compare(Code, other.Code, StringComparison.OrdinalIgnoreCase);
		}

		public int CompareTo(object obj) {
			return CompareTo(obj as PairLanguage);
		}

		public override bool Equals(object obj) {
			PairLanguage other = obj as PairLanguage;
			return other != null && string.Equals(Code, other.Code, StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode() {
			// Lowercased so that codes equal apart from case hash alike, as "EN" and "en" do; a
			// null code hashes like an empty one.
			return (Code ?? "").ToLowerInvariant().GetHashCode();
		}
	}

	/// <summary>The source and target language of translation memory entries.</summary>
	public class LanguagePair : IComparable<LanguagePair>, IComparable {
		public LanguagePair(string sourceLanguage, string targetLanguage) {
			SourceLanguage = new PairLanguage(sourceLanguage);
			TargetLanguage = new PairLanguage(targetLanguage);
		}

		public PairLanguage SourceLanguage { get; private set; }
		public PairLanguage TargetLanguage { get; private set; }

		public int CompareTo(LanguagePair other) {
			if (other == null)
				return 1;
			int c = SourceLanguage.CompareTo(other.SourceLanguage);
			return c != 0 ? c : TargetLanguage.CompareTo(other.TargetLanguage);
		}

		public int CompareTo(object obj) {
			return CompareTo(obj as LanguagePair);
		}

		public override bool Equals(object obj) {
			LanguagePair other = obj as LanguagePair;
			return other != null && SourceLanguage.Equals(other.SourceLanguage) && TargetLanguage.Equals(other.TargetLanguage);
		}

		public override int GetHashCode() {
			// Weighting the source by 31 means that swapping source and target usually changes the
			// hash.
			return SourceLanguage.GetHashCode() * 31 + TargetLanguage.GetHashCode();
		}

		public override string ToString() {
			return string.Format("{0} - {1}", SourceLanguage.Language, TargetLanguage.Language);
		}
	}
}
