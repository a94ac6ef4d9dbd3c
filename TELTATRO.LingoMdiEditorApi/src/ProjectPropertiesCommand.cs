/*
 * Describes a view-group command for project properties: an image from LoadImage, a constant title
 * and tooltip, and AutoWaitCursor returning true.
 */
using TELTATRO.AppKit;
using System.Drawing;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [ViewCommandGroup()]
  public class ProjectPropertiesCommand : Command {

    #region properties ///////////////////
    public override Image Image {
      get {
        return base.LoadImage(typeof(Editor), "LingoMdiEditor/ProjectPropertiesCommand.Image");
      }
    }

    public override string MenuTitle {
      get {
        // This title has no ellipsis, unlike the titles of the other project commands.
        return "Project Properties";
      }
    }

    public override bool AutoWaitCursor {
      get { return true; }
    }

    public override string ToolTipText {
      get {
        return "Open the Project Properties";
      }
    }
    #endregion // properties /////////////

  }
}
