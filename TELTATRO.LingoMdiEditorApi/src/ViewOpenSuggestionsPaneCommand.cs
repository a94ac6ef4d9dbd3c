/*
 * Configures the view-group suggestions pane command: an image, a constant title and tooltip,
 * AutoWaitCursor returning true, and a shortcut declared last.
 */
namespace TELTATRO.LingoMdiEditorApi {
  using TELTATRO.AppKit;
  using System.Drawing;
  using System.Windows.Forms;

  //---------------------------
  [ViewCommandGroup()]
  public class ViewOpenSuggestionsPaneCommand : Command {

    #region properties ///////////////////
    public override Image Image {
      get {
        return base.LoadImage(typeof(Editor), "LingoMdiEditor/ViewOpenSuggestionsPaneCommand.Image");
      }
    }

    public override string MenuTitle {
      get {
        return "Suggestions";
      }
    }

    public override bool AutoWaitCursor {
      get { return true; }
    }

    public override string ToolTipText {
      get {
        return "Open the Suggestions Pane";
      }
    }

    public override Keys ShortcutKeys {
      get {
        // Ctrl+G. The letter is not the first letter of the title, and no other command here uses
        // it.
        return Keys.G | Keys.Control;
      }
    }
    #endregion // properties /////////////
  }
}
