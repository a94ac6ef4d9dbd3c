/*
 * Defines the view-group next-page command. It can take a default argument at construction and
 * exposes its shortcut, title, tooltip and image through getters.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  using TELTATRO.AppKit;

  //---------------------------
  [ViewCommandGroup()]
  public class NavigateNextPageCommand : Command {
    #region constructor ///////////////
    /// <summary>
    /// Leaves DefaultArgument untouched, unlike NavigatePreviousPageCommand, whose parameterless
    /// constructor passes null explicitly.
    /// </summary>
    public NavigateNextPageCommand() {
    }

    public NavigateNextPageCommand(object argument) {
      DefaultArgument = argument;
    }
    #endregion // constructor //////////

    #region properties ///////////////////
    public override Keys ShortcutKeys {
      get {
        return Keys.Next; // PageDown key
      }
    }

    public override string MenuTitle {
      get { return "Next Page"; }
    }

    public override string ToolTipText {
      get { return "Go to the next page"; }
    }

    public override Image Image {
      // Like the names in the other page-navigation commands, this name has no folder part before
      // the command name.
      get { return base.LoadImage(typeof(Editor), "NavigateNextPageCommand.Image"); }
    }
    #endregion // properties /////////////
  }
}
