/*
 * Configures a view-group command for the index keyword editor with an image from LoadImage, a
 * constant title and tooltip, and AutoWaitCursor returning true; no shortcut is set.
 */
namespace TELTATRO.LingoMdiEditorApi {
  using TELTATRO.AppKit;
  using System.Drawing;
  using System.Windows.Forms;

  //---------------------------
  [ViewCommandGroup()]
  public class ViewOpenIndexEditorCommand : Command {

    #region properties ///////////////////
    public override Image Image {
      get {
        return base.LoadImage(typeof(Editor), "LingoMdiEditor/ViewOpenIndexEditorCommand.Image");
      }
    }

    public override string MenuTitle {
      get {
        // The title and the tooltip share the same editor name.
        return "Index Keyword Editor";
      }
    }

    public override bool AutoWaitCursor {
      get { return true; }
    }
    public override string ToolTipText {
      get {
        return "Open the Index Keyword Editor";
      }
    }
    #endregion // properties /////////////
  }
}
