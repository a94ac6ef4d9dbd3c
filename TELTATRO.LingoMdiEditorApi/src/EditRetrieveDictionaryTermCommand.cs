/*
 * Provides constant text for an edit-group command. Its menu title and operation name match those
 * of EditRetrieveTermbaseTermCommand exactly, so the tooltip is the only string that differs
 * between the two.
 */
using TELTATRO.AppKit;
using System.Diagnostics;

namespace TELTATRO.LingoMdiEditorApi {

  //---------------------------
  [EditCommandGroup()]
  public class EditRetrieveDictionaryTermCommand : Command {

    public override string MenuTitle {
      [DebuggerStepThrough()]
      get {
        return "Retrieve Term...";
      }
    }

    public override string OperationName {
      [DebuggerStepThrough()]
      get {
        return "Retrieve Term";
      }
    }

    public override string ToolTipText {
      [DebuggerStepThrough()]
      get {
        return "Replace the current word with the dictionary term.";
      }
    }
  }

}
