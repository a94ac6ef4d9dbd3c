using System.Collections.Generic;

namespace TELTATRO.LingoControlsKit {
	/// <summary>The translation properties of a project file.</summary>
	public class TranslationPropertiesDialogPage {
		/// <summary>The file translation statuses, by code, with their names.</summary>
		public static IEnumerable<KeyValuePair<string, string>> TranslationProperties {
			get {
				yield return new KeyValuePair<string, string>("untranslated", "Untranslated");
				yield return new KeyValuePair<string, string>("in-progress", "In Progress");
				yield return new KeyValuePair<string, string>("translated", "Translated");
				yield return new KeyValuePair<string, string>("bundled", "Bundled");
			}
		}
	}
}
