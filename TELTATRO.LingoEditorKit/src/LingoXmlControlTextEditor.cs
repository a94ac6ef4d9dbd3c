/*
 * Builds an XML control text editor whose text control is a LingoBoxViewHostControl; LingoBoxView
 * checks for that host type and its IsPreview flag before adding translation items to its context
 * menu.
 */
using TELTATRO.AppKit;
using TELTATRO.XmlKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlEditorKit;
using TELTATRO.LingoProjectKit;

using System.Windows.Forms;

namespace TELTATRO.LingoEditorKit {
/// <summary>
/// Replaces the standard toolbar with only the show-space toggle.
/// </summary>
public class LingoXmlControlTextEditor : XmlControlTextEditor {
    public LingoXmlControlTextEditor () : base () { }

    protected override void Dispose (bool disposing) {
        base.Dispose (disposing);
    }

    protected override TELTATRO.XmlTextKit.BoxViewHostControl CreateTextControl () {
        return new LingoBoxViewHostControl ();
    }

    protected override void BuildStandardToolStripItems (ToolStrip strip) {
        // The base builder is not called, so no standard items come before this one.
        new TELTATRO.XmlTextApi.ViewToggleShowSpaceCommand ().AddTo (this, strip);
    }
}
} // end of namespace TELTATRO.LingoEditorKit
