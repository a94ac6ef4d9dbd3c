/*
 * Describes a tools-group statistics command with a constant menu title and tooltip, plus an image
 * loaded through the base LoadImage on each read; the title has no ellipsis.
 */
using TELTATRO.AppKit;
using System.Drawing;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [ToolsCommandGroup()]
  public class ToolsComputeStatisticsCommand : Command {
    public override Image Image {
      get {
        return base.LoadImage(typeof(Editor), "LingoMdiEditor/ToolsComputeStatisticsCommand.Image");
      }
    }

    public override string MenuTitle {
      get {
        return "Compute Statistics";
      }
    }

    public override string ToolTipText {
      get {
        return "Scan files and report statistics";
      }
    }
  }

}
