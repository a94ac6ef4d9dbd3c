/*
 * Hosts lingo box documents, always creating them read-only. IsPreview is read by LingoBoxView to
 * trim its menu. The URL overload records ReferenceUrl, which the XmlDocument overload later uses
 * as the source of documents loaded from memory.
 */
using TELTATRO.XmlTextKit;
using TELTATRO.CoreKit;
using System.Xml;

namespace TELTATRO.LingoEditorKit {
public class LingoBoxViewHostControl: BoxViewHostControl {
    public bool IsPreview { get; set; }
    public LingoBoxViewHostControl() { }

    public override void LoadDocument (BoxDocument doc) {
        base.LoadDocument (doc);
    }

    public override void LoadDocument (IUrl path) {
        ReferenceUrl = path;
        // If the URL's Tag already holds a loaded document, that document is reused instead of
        // being loaded again.
        if (path.Tag is LingoBoxDocument) {
            var doc = path.Tag as LingoBoxDocument;
            LoadDocument (doc);
            return;
        }
        var newdoc = new LingoBoxDocument (BoxDocument.Mode.ReadOnly);
        newdoc.EnableHtmlPatches = true;
        newdoc.ExecContext = this.ExecContext;
        newdoc.Load (path);
        LoadDocument (newdoc);
    }

	public override void LoadDocument (XmlDocument xmldoc) {
        // The current document is disposed before its replacement is created.
        if (BoxDocument != null) {
            BoxDocument.Dispose ();
            BoxDocument = null;
        }
        var newdoc = new LingoBoxDocument (BoxDocument.Mode.ReadOnly);
        newdoc.ExecContext = base.ExecContext;
        // The reference URL is used only when the XML has no base URI of its own.
        if (ReferenceUrl != null && string.IsNullOrEmpty (xmldoc.BaseURI)) {
            newdoc.SourceUrl = ReferenceUrl;
        }
        newdoc.Load (xmldoc);
        LoadDocument (newdoc);
    }
}
} // end of namespace TELTATRO.LingoEditorKit
