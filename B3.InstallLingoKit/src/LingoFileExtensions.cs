/*
 * Registers four Lingo document extensions (project, translation memory, termbase and dictionary)
 * with the shared application, each with a program identifier and a display name.
 */
namespace B3.InstallLingoKit {
	/// <summary>Associates Lingo's file types with the program.</summary>
	public static class LingoFileExtensions {
		public static void Install() {
			var app = TELTATRO.AppKit.Application.Shared;
			app.RegisterFileExtension("liproj", "B3.LingoProject", "Lingo Project");
			app.RegisterFileExtension("lidb", "B3.LingoTranslationMemory", "Lingo Translation Memory");
			app.RegisterFileExtension("litdb", "B3.LingoTermbase", "Lingo Termbase");
			app.RegisterFileExtension("mcddb", "B3.LingoDictionary", "Lingo Dictionary");
		}
	}
}
