/*
 * Defines the First Page view command with a fixed menu title, tooltip and Ctrl+PageUp shortcut,
 * and an image the base LoadImage fetches by name with Editor as the anchor type.
 */
using TELTATRO.AppKit;
using System.Drawing;
using System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [ViewCommandGroup()]
  public class NavigateFirstPageCommand : Command {

    #region properties ///////////////////
    public override Keys ShortcutKeys {
      get {
        // Ctrl+PageUp; Last Page has Ctrl+PageDown.
        return Keys.Prior | Keys.Control;
      }
    }

    public override string MenuTitle {
      get { return "First Page"; }
    }

    public override string ToolTipText {
      get { return "Go to the first page"; }
    }

    /// <summary>
    /// This resource name has no LingoMdiEditor/ prefix.
    /// </summary>
    public override Image Image {
      // Each read of this property calls LoadImage again, since no field here keeps the result.
      get { return base.LoadImage(typeof(Editor), "NavigateFirstPageCommand.Image"); }
    }
    #endregion // properties /////////////
  }
}
