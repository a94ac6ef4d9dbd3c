using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace TELTATRO.XmlKit {
	/// <summary>A language by its xml:lang code.</summary>
	public class XmlLanguage {
		public XmlLanguage(string code, string language) {
			Code = code;
			Language = language;
		}

		public string Code { get; private set; }
		public string Language { get; private set; }

		public override string ToString() {
			return Language;
		}
	}

	/// <summary>The languages the program knows, by their xml:lang codes ("en", "de-DE").</summary>
	public class XmlLanguageManager : IEnumerable<XmlLanguage> {
		static readonly XmlLanguageManager sShared = new XmlLanguageManager();
		List<XmlLanguage> mLanguages;

		public static XmlLanguageManager Shared {
			get { return sShared; }
		}

		/// <summary>The languages and their regional forms, sorted by name.</summary>
		public IList<XmlLanguage> Languages {
			get {
				if (mLanguages == null)
					mLanguages = CultureInfo.GetCultures(CultureTypes.NeutralCultures | CultureTypes.SpecificCultures)
						.Where(c => !string.IsNullOrEmpty(c.Name))
						.Select(c => new XmlLanguage(c.Name, c.EnglishName))
						.OrderBy(l => l.Language, StringComparer.OrdinalIgnoreCase).ToList();
				return mLanguages;
			}
		}

		public IEnumerator<XmlLanguage> GetEnumerator() {
			return Languages.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		static CultureInfo Find(string code) {
			try {
				return string.IsNullOrEmpty(code) ? null : CultureInfo.GetCultureInfo(code);
			} catch (ArgumentException) {
				return null;
			}
		}

		/// <summary>The language's name ("German"), or the code when it is not known.</summary>
		public string GetName(string code) {
			CultureInfo c = Find(code);
			return c == null ? code : (c.IsNeutralCulture ? c.EnglishName : c.Parent.EnglishName);
		}

		/// <summary>The language of a code, named as GetName names it; null when the code is not known.</summary>
		public XmlLanguage this[string code] {
			get { return Find(code) == null ? null : new XmlLanguage(code, GetName(code)); }
		}

		/// <summary>The name with its region ("German (Germany)"), or the code when it is not known.</summary>
		public string GetFullName(string code) {
			CultureInfo c = Find(code);
			return c == null ? code : c.EnglishName;
		}
	}
}
