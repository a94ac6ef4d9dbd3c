/*
 * Supplies a tools-group command for adding one termbase term: a constant tooltip and title, and
 * an image that the inherited LoadImage resolves on each read.
 */
using TELTATRO.AppKit;
using System.Drawing;
using System.Windows.Forms;
using SWF = System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [ToolsCommandGroup()]
  public class ToolsUploadTermbaseTermCommand : Command {
    public override string ToolTipText {
      get {
        return "Upload new term to termbase";
      }
    }

    public override string MenuTitle {
      get {
        return "Add New Term...";
      }
    }

    public override Image Image {
      get {
        return LoadImage(typeof(Editor), "LingoMdiEditor/ToolsUploadTermbaseTermCommand.Image");
      }
    }

  }
}
