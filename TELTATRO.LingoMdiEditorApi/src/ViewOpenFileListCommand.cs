/*
 * Configures the view-group file list command: an image, a constant title and tooltip,
 * AutoWaitCursor returning true, and a Control-modified shortcut.
 */
namespace TELTATRO.LingoMdiEditorApi {
  using TELTATRO.AppKit;
  using System.Drawing;
  using System.Windows.Forms;

  //---------------------------
  [ViewCommandGroup()]
  public class ViewOpenFileListCommand : Command {

    #region properties ///////////////////
    public override Image Image {
      get {
        // Resolved anew on every read.
        return base.LoadImage(typeof(Editor), "LingoMdiEditor/ViewOpenFileListCommand.Image");
      }
    }

    public override string MenuTitle {
      get {
        return "File List";
      }
    }

    public override bool AutoWaitCursor {
      get { return true; }
    }

    public override Keys ShortcutKeys {
      get {
        // Ctrl+R, formed by OR-ing the R key with the Control modifier flag.
        return Keys.R | Keys.Control;
      }
    }


    public override string ToolTipText {
      get {
        return "Open the File List";
      }
    }
    #endregion // properties /////////////
  }
}
