/*
 * Configures a translate command tagged with the view command group attribute, returning true for
 * AutoWaitCursor alongside a constant title and tooltip.
 */
using TELTATRO.AppKit;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [ViewCommandGroup()]
  public class EditTranslateSelectionCommand : Command {

    public override string MenuTitle {
      get {
        return "Translate...";
      }
    }

    public override bool AutoWaitCursor {
      get {
        return true;
      }
    }

    public override string ToolTipText {
      get {
        return "Translate the selected text";
      }
    }

  }
}
