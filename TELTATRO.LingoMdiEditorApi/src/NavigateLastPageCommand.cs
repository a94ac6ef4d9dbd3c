/*
 * Defines the view-group last-page command with a modified page-key shortcut, a constant title and
 * tooltip, and an image loaded through the base LoadImage.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  using TELTATRO.AppKit;

  //---------------------------
  [ViewCommandGroup()]
  public class NavigateLastPageCommand : Command {

    /// <summary>
    /// Ctrl+PageDown.
    /// </summary>
    public override Keys ShortcutKeys {
      get {
        // Keys.Next is PageDown. Adding the Control flag separates this shortcut from the plain
        // PageDown that NavigateNextPageCommand returns.
        return Keys.Next | Keys.Control;
      }
    }

    public override string MenuTitle {
      get { return "Last Page"; }
    }

    public override string ToolTipText {
      get { return "Go to the last page"; }
    }

    public override Image Image {
      get { return base.LoadImage(typeof(Editor), "NavigateLastPageCommand.Image"); }
    }
  }
}
