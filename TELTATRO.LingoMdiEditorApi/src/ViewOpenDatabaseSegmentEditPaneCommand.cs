/*
 * Configures a view-group command for the segment editor pane with an image, a constant title and
 * tooltip, and AutoWaitCursor returning true; it defines no shortcut.
 */
namespace TELTATRO.LingoMdiEditorApi {
  using TELTATRO.AppKit;
  using System.Drawing;
  using System.Windows.Forms;

  //---------------------------
  [ViewCommandGroup()]
  public class ViewOpenDatabaseSegmentEditPaneCommand : Command {

    #region properties ///////////////////
    public override Image Image {
      get {
        // LoadImage is called on each read; no field holds the result.
        return base.LoadImage(typeof(Editor), "LingoMdiEditor/ViewOpenDatabaseSegmentEditPaneCommand.Image");
      }
    }

    public override string MenuTitle {
      get {
        return "Segment Editor";
      }
    }

    public override bool AutoWaitCursor {
      get { return true; }
    }

    public override string ToolTipText {
      get {
        return "Open the Segment Editor Pane";
      }
    }
    #endregion // properties /////////////
  }
}
