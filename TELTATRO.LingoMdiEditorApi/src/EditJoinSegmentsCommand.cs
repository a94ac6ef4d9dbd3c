/*
 * Defines the edit-group join command's menu title, tooltip and image, all returned from getters
 * with no stored state.
 */
using TELTATRO.AppKit;
using System.Drawing;
using System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [EditCommandGroup()]
  public class EditJoinSegmentsCommand : Command {

    public override string MenuTitle {
      get {
        return "Join";
      }
    }

    public override string ToolTipText {
      get {
        return "Join the selected segments";
      }
    }
    #region image
    public override Image Image {
      get {
        // LoadImage runs on every read of Image, because no field keeps the result.
        return LoadImage(typeof(Editor), "LingoMdiEditor/EditJoinSegmentsCommand.Image");
      }
    }
    #endregion image
  }
}
