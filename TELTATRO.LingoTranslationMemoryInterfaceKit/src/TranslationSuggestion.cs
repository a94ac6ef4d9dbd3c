using System;

using TELTATRO.AppKit;

namespace TELTATRO.LingoTranslationMemoryInterfaceKit {
	/// <summary>
	/// A source/translation pair with its rank. Two suggestions are equal when their segments
	/// are, whatever their rank, so merged lists hold each pair once.
	/// </summary>
	public class TranslationSuggestion : ITranslationSuggestion {
		public TranslationSuggestion(ITokenizedString sourceSegment, ITokenizedString targetSegment, int rank) {
			SourceSegment = sourceSegment;
			TargetSegment = targetSegment;
			Rank = rank;
		}

		public ITokenizedString SourceSegment { get; private set; }
		public ITokenizedString TargetSegment { get; private set; }
		public int Rank { get; private set; }

		public override bool Equals(object obj) {
			ITranslationSuggestion other = obj as ITranslationSuggestion;
			return other != null && Equals(SourceSegment, other.SourceSegment) && Equals(TargetSegment, other.TargetSegment);
		}

		public override int GetHashCode() {
			return (SourceSegment == null ? 0 : SourceSegment.GetHashCode()) * 31 + (TargetSegment == null ? 0 : TargetSegment.GetHashCode());
		}

		/// <summary>Whether a pair is a translation: both sides hold text, and the target's text is not its source's (a segment not translated yet holds its source's text, whatever its tags' attributes hold).</summary>
		public static bool IsTranslation(ITokenizedString source, ITokenizedString target) {
			return source != null && target != null && !source.IsEmpty && !target.IsEmpty && source.DisplayString != target.DisplayString;
		}

		public override string ToString() {
			return string.Format("{0}% {1} = {2}", Rank, SourceSegment == null ? "" : SourceSegment.DisplayString, TargetSegment == null ? "" : TargetSegment.DisplayString);
		}
	}
}
