/*
 * Gives a tools-group termbase command a menu title, an operation name and a tooltip as constants.
 * The operation name is the title without its trailing ellipsis.
 */
using TELTATRO.AppKit;
using System.Windows.Forms;
using SWF = System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [ToolsCommandGroup()]
  public class ToolsManageTermbasesCommand : Command {

    #region properties ///////////////////
    public override string MenuTitle {
      get {
        return "Manage Termbases...";
      }
    }

    public override string OperationName {
      get {
        return "Manage Termbases";
      }
    }

    public override string ToolTipText {
      get {
        return "Add, remove, and change which termbases to reference";
      }
    }
    #endregion // properties /////////////
  }
}
