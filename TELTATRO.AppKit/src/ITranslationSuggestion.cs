using System;

namespace TELTATRO.AppKit {
	/// <summary>A source/target pair offered for a segment, with how well it matches (a percentage, or a position).</summary>
	public interface ITranslationSuggestion {
		int Rank { get; }
		ITokenizedString SourceSegment { get; }
		ITokenizedString TargetSegment { get; }
	}
}
