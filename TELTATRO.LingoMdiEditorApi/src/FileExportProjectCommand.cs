/*
 * Overrides the menu title and tooltip of a file-group export command. Only the tooltip getter
 * carries DebuggerStepThrough, so the debugger still enters the title getter.
 */
using TELTATRO.AppKit;
using System.Diagnostics;
using SWF = System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [FileCommandGroup()]
  public class FileExportProjectCommand : Command {

    public override string MenuTitle {
      get {
        return "Export to Flare...";
      }
    }

    public override string ToolTipText {
      [DebuggerStepThrough()]
      get {
        return "Export translated files back to the original application";
      }
    }
  }
}
