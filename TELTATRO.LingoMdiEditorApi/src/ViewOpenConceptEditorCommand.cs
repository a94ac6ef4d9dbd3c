/*
 * Configures a view-group command for the concept editor, supplying an image, a constant title and
 * tooltip, and AutoWaitCursor returning true; it has no shortcut override.
 */
namespace TELTATRO.LingoMdiEditorApi {
  using TELTATRO.AppKit;
  using System.Drawing;
  using System.Windows.Forms;

  //---------------------------
  [ViewCommandGroup()]
  public class ViewOpenConceptEditorCommand : Command {

    #region properties ///////////////////
    public override Image Image {
      get {
        return base.LoadImage(typeof(Editor), "LingoMdiEditor/ViewOpenConceptEditorCommand.Image");
      }
    }

    public override string MenuTitle {
      get {
        return "Concept Editor";
      }
    }

    public override bool AutoWaitCursor {
      // Returns true, as do all the other pane and editor commands in this group.
      get { return true; }
    }
    public override string ToolTipText {
      get {
        return "Open the Concept Editor";
      }
    }
    #endregion // properties /////////////
  }
}
