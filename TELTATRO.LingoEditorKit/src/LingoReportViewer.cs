/*
 * Browser-based viewer for project HTML reports. Navigation to the start URL proceeds normally,
 * while links to files the project can translate open in an editor instead.
 */
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoProjectKit;

using System.Windows.Forms;

namespace TELTATRO.LingoEditorKit {
	public class LingoReportViewer : WebBrowserEditor {
		public LingoProject			Project { get; private set; }

		public LingoReportViewer (LingoProject project) {
			EnableInfoBar = false;
			HelpSystemCSHID = "Statistics_Browser";
			Project = project;
		}

		protected override void Dispose (bool disposing) {
			base.Dispose (disposing);
		}

		public override void OnNavigating (WebBrowserNavigatingEventArgs e) {
			var url = new Url (e.Url.ToString ());
			// Only the start URL goes through base navigation. Other URLs that cannot be
			// translated continue without a base call or cancellation.
			if (StartUpUrl.Equals (url)) {
				base.OnNavigating (e);
				return;
			}
			if (Project.CanTranslate (url)) {
				RootEditor.OpenEditorForUrl (url);
				e.Cancel = true;
			}
		}

		public static Editor CreateEditor (IUrl url, LingoProject project) {
			if (project == null)
				return null;
			// Since && binds tighter than ||, a null OpenAs with an "html" or "xhtml" extension
			// qualifies. OpenAs "xml" on an .html file does not.
			if (url.OpenAs == "html" || url.OpenAs == null && url.HasExtensionIn("html;xhtml"))
				return new LingoReportViewer(project);
			return null;
		}
	}
} // end of namespace TELTATRO.LingoEditorKit
