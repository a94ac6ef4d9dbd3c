/*
 * Supplies the tools-group termbase import command's tooltip, menu title and image. The text is
 * constant, and the image is loaded by name through the inherited LoadImage.
 */
using TELTATRO.AppKit;
using System.Drawing;
using System.Windows.Forms;
using SWF = System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [ToolsCommandGroup()]
  public class ToolsImportTBXCommand : Command {
    public override string ToolTipText {
      get {
        return "Import termbase data from TBX-Basic";
      }
    }

    public override string MenuTitle {
      get {
        return "Import TBX-Basic...";
      }
    }

    public override Image Image {
      get {
        return LoadImage(typeof(Editor), "LingoMdiEditor/ToolsImportTBXCommand.Image");
      }
    }

  }
}
