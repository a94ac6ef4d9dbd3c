/*
 * Supplies fixed display text for an edit-group command. One string serves as both the menu title
 * and the operation name, and the tooltip adds the detail.
 */
using System.Diagnostics;

namespace TELTATRO.LingoMdiEditorApi {
  using TELTATRO.AppKit;

  //---------------------------
  [EditCommandGroup()]
  public class EditCopySourceCommand : Command {

    public override string MenuTitle {
      // The debugger steps over this constant getter.
      [DebuggerStepThrough()]
      get {
        return "Revert to Source";
      }
    }

    public override string OperationName {
      [DebuggerStepThrough()]
      get {
        return "Revert to Source";
      }
    }

    public override string ToolTipText {
      [DebuggerStepThrough()]
      get {
        return "Replace the target segment with the source segment contents.";
      }
    }

  }
}
