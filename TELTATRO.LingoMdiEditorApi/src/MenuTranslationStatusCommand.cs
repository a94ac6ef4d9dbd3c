/*
 * Describes a menu-group command whose primary control type is a combo box, with a fixed width, a
 * label, a tooltip, a title and AutoWaitCursor returning true.
 */
using TELTATRO.AppKit;
using SWF = System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  //------------------------
  [MenuCommandGroup()]
  public class MenuTranslationStatusCommand : Command {

    public override string ToolTipText {
      get {
        return "Change the translation status of this file";
      }
    }
    public override string MenuTitle {
      get { return "Change status"; }
    }
    public override bool AutoWaitCursor {
      get { return true; }
    }
    public override CommandControlType PrimaryControlType {
      get {
        return CommandControlType.Combo;
      }
    }
    public override int Width {
      get {
        // A constant 150, independent of the label or any item text.
        return 150;
      }
    }
    public override string Label {
      get { return "Status: "; }
    }

  }
}
