/*
 * Gives a file-group merge command a constant tooltip and menu title, plus an image that LoadImage
 * resolves on each read, keyed by the Editor type.
 */
using TELTATRO.AppKit;
using System.Drawing;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [FileCommandGroup()]
  public class FileMergeBundleCommand : Command {

    public override string ToolTipText {
      get { return "Merge a bundle received from translators"; }
    }
    public override string MenuTitle {
      get { return "Merge Completed Bundle..."; }
    }

    public override Image Image {
      get {
        return LoadImage(typeof(Editor), "LingoMdiEditor/FileMergeBundleCommand.Image");
      }

    }
  }
}
