/*
 * Defines the view-group previous-page command with a PageUp shortcut, a constant title and
 * tooltip, an image, and an optional default argument set at construction.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  using TELTATRO.AppKit;

  //---------------------------
  [ViewCommandGroup()]
  public class NavigatePreviousPageCommand : Command {

    #region constructor ///////////////
    public NavigatePreviousPageCommand(object argument) {
      DefaultArgument = argument;
    }
    /// <summary>
    /// Chains to the one-argument constructor, so DefaultArgument is always assigned, here to null.
    /// </summary>
    public NavigatePreviousPageCommand() : this(null) {
    }
    #endregion // constructor //////////
    #region properties ///////////////////

    public override Keys ShortcutKeys {
      get {
        return Keys.Prior; // PageUp key
      }
    }

    public override string MenuTitle {
      get { return "Previous Page"; }
    }

    public override string ToolTipText {
      get { return "Go to the previous page"; }
    }

    public override Image Image {
      // LoadImage is called on every read; no field keeps the image.
      get { return base.LoadImage(typeof(Editor), "NavigatePreviousPageCommand.Image"); }
    }
    #endregion // properties /////////////
  }
}
