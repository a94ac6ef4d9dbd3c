/*
 * Declares a menu-group entry that derives from MenuCommand rather than Command and overrides only
 * its title.
 */
using TELTATRO.AppKit;
using System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  [MenuCommandGroup()]
  public class MenuAvailableTagsCommand : MenuCommand {

    public override string MenuTitle {
      get {
        return "Tags";
      }
    }
  }
}
