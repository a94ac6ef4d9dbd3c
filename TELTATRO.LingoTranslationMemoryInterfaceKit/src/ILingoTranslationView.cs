using TELTATRO.AppKit;

namespace TELTATRO.LingoTranslationMemoryInterfaceKit {
	/// <summary>A view of segment pairs whose selected pair the Suggestions pane shows and writes back.</summary>
	public interface ILingoTranslationView {
		bool ReadOnly { get; }
		ITokenizedString GetSelectedSourceText();
		ITokenizedString GetSelectedTranslatedText();
		/// <summary>What identifies the selected pair; another value means another pair.</summary>
		object GetSelectedTranslatedSelection();
		void SetSelectedTranslatedText(ITokenizedString text, object selection, bool propagate);
		void MoveNext();
		void MovePrevious();
	}

	/// <summary>A translation view whose source text and languages are edited too (a translation memory's entries).</summary>
	public interface ILingoDoubleTranslationView : ILingoTranslationView {
		string SourceLanguage { get; set; }
		string TargetLanguage { get; set; }
		void SetSelectedSourceText(ITokenizedString text, object selection, bool propagate);
	}
}
