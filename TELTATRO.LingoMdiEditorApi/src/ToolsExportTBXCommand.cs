/*
 * Describes the tools-group termbase export command with a constant tooltip and menu title, plus
 * an image that LoadImage resolves from the Editor type and a name string.
 */
using TELTATRO.AppKit;
using System.Drawing;
using System.Windows.Forms;
using SWF = System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [ToolsCommandGroup()]
  public class ToolsExportTBXCommand : Command {
    public override string ToolTipText {
      get {
        return "Export termbase to TBX-Basic";
      }
    }

    public override string MenuTitle {
      get {
        return "Export to TBX-Basic...";
      }
    }

    public override Image Image {
      get {
        return LoadImage(typeof(Editor), "LingoMdiEditor/ToolsExportTBXCommand.Image");
      }
    }

  }
}
