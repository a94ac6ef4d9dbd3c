using System;

using TELTATRO.AppKit;

namespace TELTATRO.TextUtilitiesKit {
	/// <summary>A view the termbase pane takes the selected text from and writes terms into.</summary>
	public interface ISelectedTextProvider {
		bool ReadOnly { get; }
	}

	public interface ITokenizedSelectedTextProvider : ISelectedTextProvider {
		ITokenizedString SelectedTokenizedString { get; set; }
	}

	public interface IPlainSelectedTextProvider : ISelectedTextProvider {
		string WholeSegmentText { get; }
		void SetWholeSegment(string tagged);
	}
}
