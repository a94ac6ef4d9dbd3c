/*
 * Declares a tools-group project-wide command whose only overrides are a constant tooltip and menu
 * title.
 */
using TELTATRO.AppKit;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [ToolsCommandGroup()]
  public class ToolsSuggestProjectStringsCommand : Command {

    public override string ToolTipText {
      get {
        return "Leverage translation memory across the whole project";
      }
    }

    public override string MenuTitle {
      get {
        return "Apply TM to Project...";
      }
    }

  }
}
