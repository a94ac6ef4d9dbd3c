using TELTATRO.AppKit;

namespace TELTATRO.LingoMdiEditorApi {
  //--------------------------------
  [ToolsCommandGroup()]
  public abstract class ToolsLingoServerCommand : Command {
  }
}
