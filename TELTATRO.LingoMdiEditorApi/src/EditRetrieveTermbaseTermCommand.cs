/*
 * Supplies constant text for an edit-group command whose menu title and operation name are
 * identical to those of EditRetrieveDictionaryTermCommand, so the tooltip is the only
 * distinguishing string.
 */
using TELTATRO.AppKit;
using System.Diagnostics;
using System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {

  //---------------------------
  [EditCommandGroup()]
  public class EditRetrieveTermbaseTermCommand : Command {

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
        return "Replace the current phrase with the result from the termbase.";
      }
    }
  }

}
