/*
 * Describes a two-state view-group command. MenuTitle and CheckedMenuTitle give the text for each
 * state, HighlightCheckedState returns true, and the command also has an image, a wait cursor, a
 * Ctrl+L shortcut and a tooltip.
 */
using TELTATRO.AppKit;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using SWF = System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {

  //---------------------------
  [ViewCommandGroup()]
  public class ViewToggleGridViewColorsCommand : Command {
    public override Image Image {
      get {
        return base.LoadImage(typeof(Editor), "LingoMdiEditor/ViewToggleGridViewColorsCommand.Image");
      }
    }

    /// <summary>
    /// Holds the other state's wording from MenuTitle; the two strings name opposite display
    /// choices.
    /// </summary>
    public override string CheckedMenuTitle {
      get {
        return "Display fonts and colors";
      }
    }

    public override bool HighlightCheckedState {
      get {
        // True here, whereas ViewTogglePreviewModeCommand returns false.
        return true;
      }
    }

    public override string MenuTitle {
      get {
        return "Display plain text";
      }
    }

    public override bool AutoWaitCursor {
      get {
        return true;
      }
    }

    public override Keys ShortcutKeys {
      get {
        return Keys.L | Keys.Control;
      }
    }

    public override string ToolTipText {
      get {
        return "Switch between the topic's font and color settings and plain black text on white background";
      }
    }
  }
}
