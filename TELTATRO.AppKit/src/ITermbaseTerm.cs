using System;
using System.Collections.Generic;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit {
	/// <summary>One term of a termbase entry, in one language, with the text it was taken from.</summary>
	public interface ITermbaseTerm {
		string Language { get; }
		string Text { get; }
		string Context { get; }
	}

	/// <summary>A termbase entry as a lookup returns it: the terms that translate the phrase found.</summary>
	public interface ITermbaseEntry {
		List<ITermbaseTerm> Terms { get; }
	}

	/// <summary>The termbases the program refers to, and the lookup of their terms in a text.</summary>
	public interface ITermbaseAdminController {
		/// <summary>The number of referenced termbases.</summary>
		int Count { get; }
		/// <summary>The referenced termbase files, in the order they are searched.</summary>
		UrlList Termbases { get; }
		/// <summary>Makes a new, empty termbase file and refers to it.</summary>
		void CreateTermbase(IUrl url);
		/// <summary>Refers to an existing termbase file; false when it does not exist.</summary>
		bool AddTermbase(IUrl url);
		void RemoveTermbase(IUrl url);
		/// <summary>
		/// The entries of the referenced termbases with a term that occurs in the text, keyed by that
		/// term; each carries the entry's terms in the other languages.
		/// </summary>
		IEnumerable<KeyValuePair<string, ITermbaseEntry>> SearchInTermbases(string text);
	}
}
