using TELTATRO.AppKit;

namespace TELTATRO.LocalizationEditorKit {
	/// <summary>An editor of a file being localized into one language, which the panes ask for that language when no project gives it.</summary>
	public class LocalizationEditor : Editor {
		public string TargetLanguage { get; set; }
	}
}
