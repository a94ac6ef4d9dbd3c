/*
 * Declares a tools-group project upload command that overrides only its tooltip and menu title,
 * each returning a constant string.
 */
using TELTATRO.AppKit;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [ToolsCommandGroup()]
  public class ToolsUploadProjectStringsCommand : Command {
    public override string ToolTipText {
      get {
        return "Upload all segments in this project to translation memory";
      }
    }

    public override string MenuTitle {
      get {
        return "Upload Entire Project...";
      }
    }

  }
}
