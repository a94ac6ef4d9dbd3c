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
        // RButton (0x02) combined with Space (0x20) gives 0x22, which is Keys.Next. The result is
        // Ctrl+PageDown.
        return Keys.RButton | Keys.Space | Keys.Control;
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
      get { return base.LoadImage(typeof(Editor), "NavigateFirstPageCommand.Image"); }
    }
    #endregion // properties /////////////
  }
}
