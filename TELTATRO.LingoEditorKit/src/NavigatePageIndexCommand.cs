/*
 * Toolbar command that shows the current page in a 90-wide text combo box labelled "Page:". Its
 * toolbar item is a PaginationToolStripHost instead of the default item.
 */
using TELTATRO.LingoControlsKit;
using System.Windows.Forms;
using TELTATRO.AppKit;

namespace TELTATRO.LingoEditorKit {
[ViewCommandGroup ()]
public class NavigatePageIndexCommand: Command {
    public override string MenuTitle { get { return "(page)"; } }
    public override string ToolTipText { get { return "Current page number"; } }
    public override CommandControlType PrimaryControlType { get { return CommandControlType.ComboBoxText; } }
    public override int Width { get { return 90; } }
    public override string Label { get { return "Page:"; } }
    public NavigatePageIndexCommand () {}

    protected override ToolStripItem CreateToolStripItem (ToolStrip menu) {
        return new PaginationToolStripHost (Label);
    }
}
} // end of namespace TELTATRO.LingoEditorKit
