using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoEditorKit;

namespace TELTATRO.LingoMdiEditorKit {
	public partial class LingoMdiEditor {
		/// <summary>
		/// The Correction Editor (OpenAs "fixxml") or the report viewer, opened at url; null for
		/// other urls. The viewer takes html opened as html, and html the project does not
		/// translate (reports); the project's own html files are left to the topic editor.
		/// </summary>
		Editor CreateViewerEditor(IUrl url) {
			var text = LingoTextEditor.CreateEditor(url, mProject) as LingoTextEditor;
			if (text != null) {
				text.OwnerEditor = this;
				text.Open(url);
				return text;
			}
			if (mProject == null || (url.OpenAs != "html" && mProject.CanTranslate(url)))
				return null;
			var viewer = LingoReportViewer.CreateEditor(url, mProject) as LingoReportViewer;
			if (viewer != null) {
				viewer.OwnerEditor = this;
				viewer.Open(url);
			}
			return viewer;
		}
	}
}
