/*
 * Converts between TargetState and the state attribute of an XLIFF 1.2 target, in both directions.
 * The mapping is not a round trip: FromXliff folds several attribute values into one state, and
 * ToXliff writes one fixed value per state. Neutral stands for "no attribute", so ToXliff returns
 * null for it, and FromXliff returns it for anything it does not know.
 */
using System;

namespace TELTATRO.XliffKit {
	/// <summary>The state attribute of an XLIFF 1.2 target; Neutral is a target without one.</summary>
	public enum TargetState {
		Neutral,
		NeedsTranslation,
		Translated,
		NeedsReviewTranslation,
		TranslationApproved,
		ReviewerApproved,
		TranslationRejected,
		ReviewRejectedFinal
	}

	public static class TargetStates {
		/// <summary>The attribute value written for a state; null for Neutral.</summary>
		public static string ToXliff(TargetState state) {
			switch (state) {
				case TargetState.NeedsTranslation: return "needs-translation";
				case TargetState.Translated: return "translated";
				case TargetState.NeedsReviewTranslation: return "needs-review-translation";
				case TargetState.TranslationApproved: return "final";
				case TargetState.ReviewerApproved: return "signed-off";
				case TargetState.TranslationRejected: return "x-translation-rejected";
				case TargetState.ReviewRejectedFinal: return "x-review-rejected";
			}
			// Neutral falls through the switch to this return, and so does any integer cast to
			// TargetState that names no member; both write no attribute.
			return null;
		}

		public static TargetState FromXliff(string value) {
			switch (value) {
				// The four values in this group all read as NeedsTranslation and are written back
				// as "needs-translation". So ToXliff(FromXliff(v)) gives back v only for the
				// values ToXliff itself writes.
				case "new":
				case "needs-translation":
				case "needs-l10n":
				case "needs-adaptation":
					return TargetState.NeedsTranslation;
				case "translated":
					return TargetState.Translated;
				case "needs-review-translation":
				case "needs-review-l10n":
				case "needs-review-adaptation":
					return TargetState.NeedsReviewTranslation;
				case "final":
					return TargetState.TranslationApproved;
				case "signed-off":
					return TargetState.ReviewerApproved;
				case "x-translation-rejected":
					return TargetState.TranslationRejected;
				case "x-review-rejected":
					return TargetState.ReviewRejectedFinal;
			}
			// A null value also ends here, because a switch on a null string matches no case. An
			// unknown value therefore reads as Neutral, and ToXliff then writes no attribute for
			// it.
			return TargetState.Neutral;
		}
	}
}
