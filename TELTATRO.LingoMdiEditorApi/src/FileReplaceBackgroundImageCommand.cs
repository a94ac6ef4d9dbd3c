/*
 * Sets the menu title, tooltip and image of a file-group command, each through a getter that
 * computes its value on demand instead of storing it.
 */
using TELTATRO.AppKit;
using System.Drawing;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [FileCommandGroup()]
  public class FileReplaceBackgroundImageCommand : Command {

    public override string MenuTitle {
      get { return "Replace Background Image..."; }
    }

    public override string ToolTipText {
      get { return "Replace the background image with a localized version"; }
    }

    public override Image Image {
      get {
        return LoadImage(typeof(Editor), "FileReplaceImageCommand.Image");
      }
    }
  }
}
