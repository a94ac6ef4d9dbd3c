/*
 * Describes a tools-group upload command for selected segments, with a constant tooltip and title,
 * an Alt+U shortcut and an image from LoadImage.
 */
using TELTATRO.AppKit;
using System.Drawing;
using System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [ToolsCommandGroup()]
  public class ToolsUploadStringsCommand : Command {
    public override string ToolTipText {
      get {
        return "Upload selected segments in the current file to the Translation Memory";
      }
    }

    public override string MenuTitle {
      get {
        return "Upload Selected";
      }
    }

    public override Keys ShortcutKeys {
      get {
        // Plain Alt+U; adding Shift gives the shortcut of ToolsUploadAllStringsCommand instead.
        return Keys.U | Keys.Alt;
      }
    }

    public override Image Image {
      get {
        return LoadImage(typeof(Editor), "LingoMdiEditor/ToolsUploadStrings.Image");
      }
    }

  }
}
