/*
 * Describes a tools-group command through a constant tooltip and title, an image from LoadImage,
 * and a three-key shortcut.
 */
using TELTATRO.AppKit;
using System.Drawing;
using System.Windows.Forms;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [ToolsCommandGroup()]
  public class ToolsUploadAllStringsCommand : Command {
    public override string ToolTipText {
      get {
        return "Upload all translated segments in the current file to the Translation Memory";
      }
    }

    public override string MenuTitle {
      get {
        return "Upload this file...";
      }
    }

    public override Keys ShortcutKeys {
      get {
        // Alt+Shift+U. The Shift flag keeps it distinct from the Alt+U of
        // ToolsUploadStringsCommand.
        return Keys.U | Keys.Alt | Keys.Shift;
      }
    }

    public override Image Image {
      get {
        return LoadImage(typeof(Editor), "LingoMdiEditor/ToolsUploadAllStringsCommand.Image");
      }
    }

  }
}
