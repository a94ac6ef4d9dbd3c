/*
 * Overrides only the menu title and tooltip of a view-group command, both as constant strings. The
 * title begins with the lowercase word "of".
 */
using SWF = System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  using TELTATRO.AppKit;

  //---------------------------
  [ViewCommandGroup()]
  public class NavigatePageCountCommand : Command {
    #region properties ///////////////////

    public override string MenuTitle {
      get { return "of (page count)"; }
    }

    public override string ToolTipText {
      get { return "Page count"; }
    }

    #endregion // properties /////////////
  }
}
