/*
 * Declares a menu-group command that can be built empty, with a default argument, or with an
 * argument and a caption, and that returns Toolbar as its primary control type.
 */
namespace TELTATRO.LingoMdiEditorApi {
  using TELTATRO.AppKit;

  [MenuCommandGroup()]
  public class MenuTranslationMemoryCommand : Command {

    #region Create ///////////////////

    /// <summary>
    /// Leaves DefaultArgument and Caption as Command sets them.
    /// </summary>
    public MenuTranslationMemoryCommand() {
    }

    public MenuTranslationMemoryCommand(object argument) {
      DefaultArgument = argument;
    }

    public MenuTranslationMemoryCommand(object argument, string caption) {
      // Caption is assigned before DefaultArgument.
      Caption = caption;
      DefaultArgument = argument;
    }
    #endregion // Create /////////////////

    #region properties ///////////////////
    public override string MenuTitle {
      get {
        // The ampersand follows the Windows Forms access-key convention and marks the letter r.
        return "T&ranslate";
      }
    }

    public override CommandControlType PrimaryControlType {
      get {
        return CommandControlType.Toolbar;
      }
    }
    #endregion // properties /////////////
  }
}
