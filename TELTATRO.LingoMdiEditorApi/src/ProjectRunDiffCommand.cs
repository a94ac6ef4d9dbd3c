/*
 * Gives a view-group update command its image, title and tooltip, and returns false for
 * AutoWaitCursor, stated explicitly instead of inherited.
 */
using TELTATRO.AppKit;
using System.Drawing;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [ViewCommandGroup()]
  public class ProjectRunDiffCommand : Command {
    public override Image Image {
      get {
        return base.LoadImage(typeof(Editor), "LingoMdiEditor/ProjectRunDiffCommand.Image");
      }
    }

    public override string MenuTitle {
      get { return "Update Project..."; }
    }

    public override bool AutoWaitCursor {
      get { return false; }
    }

    public override string ToolTipText {
      get { return "Update with changes to the original"; }
    }
  }
}
