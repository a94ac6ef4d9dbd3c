/*
 * Defines the "Accept and Move Next" edit command by overriding the base Command's menu title,
 * operation name, tooltip and shortcut with fixed values.
 */
using TELTATRO.AppKit;
using System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [EditCommandGroup()]
  public class EditInsertTranslationMoveDownCommand : Command {

    /// <summary>
    /// The title says Next, and the shortcut below moves down.
    /// </summary>
    public override string MenuTitle {
      get {
        // The trailing ellipsis appears only in the menu title; OperationName below uses the same
        // words without it.
        return "Accept and Move Next...";
      }
    }

    public override string OperationName {
      get {
        return "Accept and Move Next";
      }
    }

    public override string ToolTipText {
      get {
        return "Place the translated word or segment back into the active document and move to the next translation.";
      }
    }

    public override Keys ShortcutKeys {
      get {
        // Keys values are flags combined with bitwise OR, so this means Alt held with the Down
        // arrow.
        return Keys.Down | Keys.Alt;
      }
    }
  }
}
