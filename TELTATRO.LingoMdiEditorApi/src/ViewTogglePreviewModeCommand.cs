/*
 * Describes a two-state view-group command whose MenuTitle and CheckedMenuTitle name opposite
 * modes. HighlightCheckedState is false, and the command has a wait cursor, a Ctrl+M shortcut, a
 * tooltip and an image.
 */
using TELTATRO.AppKit;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using SWF = System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {

  //---------------------------
  [ViewCommandGroup()]
  public class ViewTogglePreviewModeCommand : Command {
    public override string CheckedMenuTitle {
      get { return "Switch to Translation Mode"; }
    }

    public override bool HighlightCheckedState {
      // False, the opposite of ViewToggleGridViewColorsCommand, which returns true for the same
      // property.
      get { return false; }
    }

    public override string MenuTitle {
      get { return "Switch to Preview Mode"; }
    }

    public override bool AutoWaitCursor {
      get { return true; }
    }

    public override Keys ShortcutKeys {
      get { return Keys.M | Keys.Control; }
    }

    public override string ToolTipText {
      get { return "Toggle between Translation and Preview Modes"; }
    }

    public override Image Image {
      // Called without the base qualifier, which reaches the same inherited method because this
      // class does not override LoadImage.
      get { return LoadImage(typeof(Editor), "LingoMdiEditor/ViewTogglePreviewModeCommand.Image"); }
    }
  }
}
