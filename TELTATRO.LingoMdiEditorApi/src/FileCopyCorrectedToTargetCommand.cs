/*
 * Declares a file-group command that overrides only its tooltip and menu title, each as a one-line
 * constant getter.
 */
using TELTATRO.AppKit;

namespace TELTATRO.LingoMdiEditorApi {
  //---------------------------
  [FileCommandGroup()]
  public class FileCopyCorrectedToTargetCommand : Command {

    public override string ToolTipText {
      get { return "Copy the corrected XML source file to the target for translation"; }
    }
    public override string MenuTitle {
      get { return "Copy fixed source..."; }
    }
  }
}
