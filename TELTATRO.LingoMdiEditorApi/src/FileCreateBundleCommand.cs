/*
 * Describes the file-group bundle creation command with a constant tooltip and menu title, plus an
 * image loaded through the base LoadImage against the Editor type.
 */
using TELTATRO.AppKit;
using System.Drawing;
using SWF = System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {

  //---------------------------
  [FileCommandGroup()]
  public class FileCreateBundleCommand : Command {

    public override string ToolTipText {
      get { return "Create a bundle to send to translators"; }
    }
    public override string MenuTitle {
      get { return "Prepare Translation Bundle..."; }
    }
    public override Image Image {
      get {
        return base.LoadImage(typeof(Editor), "LingoMdiEditor/FileCreateBundleCommand.Image");
      }
    }
  }
}
