/*
 * Supplies a file-group command's image, menu title and tooltip. The image comes from LoadImage
 * with the Editor type and a name string, and the text values are constants.
 */
using TELTATRO.AppKit;
using System.Drawing;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [FileCommandGroup()]
  public class FileSendForReviewCommand : Command {

    public override Image Image {
      get {
        return LoadImage(typeof(Editor), "LingoMdiEditor/FileSendForReviewCommand.Image");
      }
    }

    public override string MenuTitle {
      get {
        return "Save for Review...";
      }
    }

    public override string ToolTipText {
      get {
        return "Save files in this project to Word or PDF";
      }
    }
  }
}
