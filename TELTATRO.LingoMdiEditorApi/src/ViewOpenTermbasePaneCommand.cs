/*
 * Configures the view-group termbase pane command with an image from LoadImage, a constant title
 * and tooltip, and AutoWaitCursor returning true. Unlike the dictionary and suggestions pane
 * commands, it has no shortcut.
 */
namespace TELTATRO.LingoMdiEditorApi {
  using TELTATRO.AppKit;
  using System.Drawing;
  using System.Windows.Forms;

  //---------------------------
  [ViewCommandGroup()]
  public class ViewOpenTermbasePaneCommand : Command {

    #region properties ///////////////////
    public override Image Image {
      get {
        return base.LoadImage(typeof(Editor), "LingoMdiEditor/ViewOpenTermbasePaneCommand.Image");
      }
    }

    public override string MenuTitle {
      get {
        return "Termbase";
      }
    }

    public override bool AutoWaitCursor {
      get { return true; }
    }
    public override string ToolTipText {
      get {
        return "Open the Termbase Pane";
      }
    }
    #endregion // properties /////////////
  }
}
