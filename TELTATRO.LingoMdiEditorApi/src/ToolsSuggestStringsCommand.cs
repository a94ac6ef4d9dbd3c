/*
 * Sets the tooltip, menu title and an Alt+S shortcut for a tools-group suggest command; the
 * tooltip is the title without its ellipsis.
 */
using TELTATRO.AppKit;
using System.Windows.Forms;
using SWF = System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [ToolsCommandGroup()]
  public class ToolsSuggestStringsCommand : Command {

    public override string ToolTipText {
      get {
        return "Suggest";
      }
    }

    public override string MenuTitle {
      get {
        return "Suggest...";
      }
    }

    public override Keys ShortcutKeys {
      get {
        return Keys.S | Keys.Alt;
      }
    }
  }
}
