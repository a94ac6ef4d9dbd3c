/*
 * Configures the view-group dictionary pane command: an image, a constant title and tooltip,
 * AutoWaitCursor returning true, and a Ctrl+D shortcut.
 */
namespace TELTATRO.LingoMdiEditorApi {
  using TELTATRO.AppKit;
  using System.Drawing;
  using System.Windows.Forms;

  //---------------------------
  [ViewCommandGroup()]
  public class ViewOpenDictionaryPaneCommand : Command {

    #region properties ///////////////////
    /// <summary>
    /// The image for the dictionary pane.
    /// </summary>
    public override Image Image {
      get {
        // Loaded on each read through the base LoadImage, with the Editor type and a name string.
        return base.LoadImage(typeof(Editor), "LingoMdiEditor/ViewOpenDictionaryPaneCommand.Image");
      }
    }

    public override string MenuTitle {
      get {
        return "Dictionary";
      }
    }

    public override bool AutoWaitCursor {
      get { return true; }
    }

    public override Keys ShortcutKeys {
      get {
        // Ctrl+D is not used by any other command in these classes.
        return Keys.D | Keys.Control;
      }
    }


    public override string ToolTipText {
      get {
        return "Open the Dictionary Pane";
      }
    }
    #endregion // properties /////////////
  }
}
