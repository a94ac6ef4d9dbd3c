/*
 * Supplies the tools-group translation memory import command's tooltip, menu title and image, the
 * last loaded through the inherited LoadImage using the Editor type.
 */
using TELTATRO.AppKit;
using System.Drawing;
using System.Windows.Forms;
using SWF = System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [ToolsCommandGroup()]
  public class ToolsImportTMXCommand : Command {
    public override string ToolTipText {
      get {
        return "Import translation memory from TMX";
      }
    }

    public override string MenuTitle {
      get {
        return "Import TMX...";
      }
    }

    public override Image Image {
      get {
        return LoadImage(typeof(Editor), "LingoMdiEditor/ToolsImportTMXCommand.Image");
      }
    }

  }
}
