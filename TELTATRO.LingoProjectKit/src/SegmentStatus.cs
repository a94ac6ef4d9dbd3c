using System;

namespace TELTATRO.LingoProjectKit {
	/// <summary>
	/// Status of one segment. The editors name the same status in several ways; the aliases below
	/// are one value each, so that what the loaders, the background proposer, the colouring and
	/// the XLIFF mapping write and read agree:
	/// a status-less segment awaiting a proposal (Null), not translated (white), accepted (grey,
	/// saved as approved), an exact TM proposal (red), a fuzzy TM proposal (pink), reviewed.
	/// </summary>
	public enum SegmentStatus {
		Null = 0,
		Proposed = Null,
		MachineTranslated = Null,
		BaseTranslation = Null,

		Untranslated = 1,
		Unknown = Untranslated,
		NotStarted = Untranslated,
		Unstarted = Untranslated,
		None = Untranslated,
		Empty = Untranslated,

		Finalized = 2,
		Approved = Finalized,
		AwaitingTranslation = Finalized,

		Translated = 3,
		InPreview = Translated,
		Exact = Translated,
		ExactTranslation = Translated,

		Fuzzy = 4,
		FuzzyMatch = Fuzzy,
		PreviewFuzzyMatch = Fuzzy,

		Reviewed = 5
	}
}
