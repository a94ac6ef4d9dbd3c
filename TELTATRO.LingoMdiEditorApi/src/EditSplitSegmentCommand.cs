/*
 * Defines the menu title, tooltip and image for the edit-group split command. It overrides neither
 * the shortcut nor the operation name, so both come from Command.
 */
using TELTATRO.AppKit;
using System.Drawing;
using System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [EditCommandGroup()]
  public class EditSplitSegmentCommand : Command {

    public override string MenuTitle {
      get {
        return "Split";
      }
    }

    public override string ToolTipText {
      get {
        return "Split the current segment";
      }
    }
    #region image
    public override Image Image {
      get {
        return LoadImage(typeof(Editor), "LingoMdiEditor/EditSplitSegmentCommand.Image");
      }
    }
    #endregion image
  }
}
