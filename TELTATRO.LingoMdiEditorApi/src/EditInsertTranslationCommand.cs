/*
 * Describes an edit-group command through constant overrides: a menu title that ends in an
 * ellipsis, a shorter operation name without it, a tooltip and a keyboard shortcut.
 */
using TELTATRO.AppKit;
using System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [EditCommandGroup()]
  public class EditInsertTranslationCommand : Command {

    public override string MenuTitle {
      get {
        return "Insert Translation...";
      }
    }

    public override string OperationName {
      get {
        return "Insert Translation";
      }
    }

    public override string ToolTipText {
      get {
        return "Place the translated word or segment back into the active document.";
      }
    }

    public override Keys ShortcutKeys {
      get {
        // Alt+I, built by OR-ing the key flag with the modifier flag.
        return Keys.I | Keys.Alt;
      }
    }
  }
}
