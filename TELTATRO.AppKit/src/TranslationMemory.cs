using System;
using System.Collections.Generic;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit {
	/// <summary>
	/// A source segment with a translation. Rank is the match percentage (100 = exact) of a
	/// suggestion; for an upload it carries the row the pair came from, and the results are keyed by it.
	/// </summary>
	public interface ITranslationSuggestion {
		ITokenizedString SourceSegment { get; }
		ITokenizedString TargetSegment { get; }
		int Rank { get; }
	}

	/// <summary>What the memory did with one uploaded pair.</summary>
	public enum UploadStatus {
		/// <summary>The pair was added.</summary>
		New,
		AddedToTM = New,
		/// <summary>The memory held another translation of the source; it was replaced.</summary>
		Replaced,
		Updated = Replaced,
		/// <summary>The memory held the same texts with other tags; the entry was corrected to the uploaded markup.</summary>
		Corrected,
		UpdatedExactMatchSegment = Corrected,
		/// <summary>The memory holds another translation of the source and keeps it.</summary>
		Conflict,
		/// <summary>The memory already held the pair.</summary>
		Duplicate,
		AlreadyEqual = Duplicate,
		/// <summary>The pair was not stored (empty side or an error).</summary>
		Failed,
	}

	/// <summary>How an upload treats a source the memory already translates differently.</summary>
	public enum OverwriteMode {
		/// <summary>Replace the memory's translation with the uploaded one.</summary>
		Default,
		/// <summary>Replace it, also where the two differ in tags only.</summary>
		Force,
		/// <summary>Ask the user for each pair; a refusal keeps the memory's translation (Conflict).</summary>
		ShowDialog,
	}

	public interface IUploadInfo {
		UploadStatus Status { get; }
		/// <summary>The memory's translation before the upload (for Replaced, Corrected, Conflict), else the uploaded one.</summary>
		ITokenizedString TranslationMemorySegment { get; }
	}

	/// <summary>A translation memory the program is attached to.</summary>
	public interface ITranslationMemoryController {
		IUrl ConnectionUrl { get; }
		string DatabaseName { get; }
		/// <summary>The lowest match percentage Suggest returns.</summary>
		int SuggestionThreshold { get; set; }
		/// <summary>Exact and fuzzy matches of the segment for the language pair, best first.</summary>
		IList<ITranslationSuggestion> Suggest(string sourceLanguage, ITokenizedString segment, string targetLanguage);
		IUploadInfo Upload(string sourceLanguage, ITranslationSuggestion translation, string targetLanguage, OverwriteMode mode);
		/// <summary>Removes the entries with these source and target segments, in any language pair.</summary>
		void Delete(IEnumerable<ITranslationSuggestion> translations);
		/// <summary>The error of the last call, null when it succeeded.</summary>
		Exception LastException { get; }
		string LastExceptionString { get; }
	}
}
