/*
 * Defines a tools-group export command for translation memory: constant tooltip and title text,
 * and an image obtained from LoadImage each time Image is read.
 */
using TELTATRO.AppKit;
using System.Drawing;
using System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [ToolsCommandGroup()]
  public class ToolsExportTMXCommand : Command {
    public override string ToolTipText {
      get {
        return "Export translation memory to TMX";
      }
    }

    public override string MenuTitle {
      get {
        return "Export to TMX...";
      }
    }

    public override Image Image {
      get {
        return LoadImage(typeof(Editor), "LingoMdiEditor/ToolsExportTMXCommand.Image");
      }
    }

  }

}
