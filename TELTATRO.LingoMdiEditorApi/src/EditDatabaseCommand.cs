/*
 * Gives an edit-group command its tooltip and menu title as constant strings; nothing else is
 * overridden, so every other member comes from Command.
 */
using TELTATRO.AppKit;
using System;
using System.Windows.Forms;
using SWF = System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [EditCommandGroup()]
  public class EditDatabaseCommand : Command {

    public override string ToolTipText {
      get {
        return "Edit Lingo translation memory database";
      }
    }

    public override string MenuTitle {
      get {
        return "Edit Translation Memory...";
      }
    }

  }
}
