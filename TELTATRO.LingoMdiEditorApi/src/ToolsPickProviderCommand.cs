/*
 * Subclasses ToolsLingoServerCommand and contributes only a constant tooltip and menu title for
 * choosing a translation memory provider.
 */
using TELTATRO.AppKit;
using System;
using System.Windows.Forms;
using SWF = System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [ToolsCommandGroup()]
  public class ToolsPickProviderCommand : ToolsLingoServerCommand {

    public override string ToolTipText {
      get {
        return "Choose translation memory provider";
      }
    }

    public override string MenuTitle {
      get {
        return "Choose Translation Memory...";
      }
    }

  }
}
