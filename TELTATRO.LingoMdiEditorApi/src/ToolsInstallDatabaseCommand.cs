/*
 * Derives from ToolsLingoServerCommand instead of directly from Command, and adds only a constant
 * tooltip and menu title for a tools-group install command.
 */
using TELTATRO.AppKit;
using System;
using System.Windows.Forms;
using SWF = System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [ToolsCommandGroup()]
  public class ToolsInstallDatabaseCommand : ToolsLingoServerCommand {

    public override string ToolTipText {
      get {
        return "Install Lingo translation memory database";
      }
    }

    public override string MenuTitle {
      get {
        return "Install Translation Memory...";
      }
    }

  }
}
