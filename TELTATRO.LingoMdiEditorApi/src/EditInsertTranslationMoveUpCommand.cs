/*
 * Defines the edit command that accepts a translation and steps back to the previous one,
 * overriding Command with a fixed menu title, operation name, tooltip and Alt+Up shortcut.
 */
using TELTATRO.AppKit;
using System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [EditCommandGroup()]
  public class EditInsertTranslationMoveUpCommand : Command {

    public override string MenuTitle {
      get {
        return "Accept and Go Back...";
      }
    }

    public override string OperationName {
      get {
        // This name adds the word Translation and drops the ellipsis that the menu title carries.
        return "Accept Translation and Go Back";
      }
    }

    public override string ToolTipText {
      get {
        return "Place the translated word or segment back into the active document and move to the previous translation.";
      }
    }

    /// <summary>
    /// Alt+Up.
    /// </summary>
    public override Keys ShortcutKeys {
      get {
        return Keys.Up | Keys.Alt;
      }
    }
  }
}
