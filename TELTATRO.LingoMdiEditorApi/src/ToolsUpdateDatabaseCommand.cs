/*
 * Subclasses ToolsLingoServerCommand and supplies constant tooltip and menu title text for a
 * tools-group schema update command.
 */
using TELTATRO.AppKit;
using System;
using System.Windows.Forms;
using SWF = System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [ToolsCommandGroup()]
  public class ToolsUpdateDatabaseCommand : ToolsLingoServerCommand {

    public override string ToolTipText {
      get {
        return "Update Lingo translation memory database";
      }
    }

    public override string MenuTitle {
      get {
        return "Update Translation Memory Schema...";
      }
    }

  }
}
