/*
 * Mirrors the selection translate command for titles: a view-group attribute, AutoWaitCursor
 * returning true, and constant menu title and tooltip strings.
 */
using TELTATRO.AppKit;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [ViewCommandGroup()]
  public class EditTranslateTitleCommand : Command {

    public override string MenuTitle {
      get {
        return "Title...";
      }
    }

    public override bool AutoWaitCursor {
      get {
        return true;
      }
    }

    public override string ToolTipText {
      get {
        return "Translate the title";
      }
    }

  }
}
