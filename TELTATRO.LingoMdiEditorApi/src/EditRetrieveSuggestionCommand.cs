/*
 * Supplies the menu title, operation name and tooltip for an edit-group command as constant
 * strings, each from a getter the debugger steps over.
 */
using System.Diagnostics;

namespace TELTATRO.LingoMdiEditorApi {
  using TELTATRO.AppKit;

  //---------------------------
  [EditCommandGroup()]
  public class EditRetrieveSuggestionCommand : Command {

    public override string MenuTitle {
      [DebuggerStepThrough()]
      get {
        // The ellipsis appears only here, not in the operation name.
        return "Retrieve Suggestion...";
      }
    }

    public override string OperationName {
      [DebuggerStepThrough()]
      get {
        return "Retrieve Suggestion";
      }
    }

    public override string ToolTipText {
      [DebuggerStepThrough()]
      get {
        return "Copy the suggested segment into the editing window.";
      }
    }
  }

}
