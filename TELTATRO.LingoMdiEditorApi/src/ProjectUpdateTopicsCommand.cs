/*
 * Declares a view-group command with a constant title and tooltip and an explicit false for
 * AutoWaitCursor; it has no image override.
 */
using TELTATRO.AppKit;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [ViewCommandGroup()]
  public class ProjectUpdateTopicsCommand : Command {

    public override string MenuTitle {
      get { return "Update Topics..."; }
    }

    public override bool AutoWaitCursor {
      get { return false; }
    }

    public override string ToolTipText {
      get { return "Update Keywords and Concepts in Topics"; }
    }
  }
}
