/*
 * Declares a tools-group command for adding several termbase terms at once, overriding only its
 * tooltip and menu title with constants.
 */
using TELTATRO.AppKit;
using System.Windows.Forms;
using SWF = System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [ToolsCommandGroup()]
  public class ToolsQuickAddTermbaseTermsCommand : Command {
    public override string ToolTipText {
      get {
        return "Upload several new terms to termbase";
      }
    }

    public override string MenuTitle {
      get {
        return "Quick Add Terms...";
      }
    }

  }
}
