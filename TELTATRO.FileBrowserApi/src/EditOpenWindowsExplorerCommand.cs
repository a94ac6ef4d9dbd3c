using System;

using TELTATRO.AppKit;

namespace TELTATRO.FileBrowserApi {
	/// <summary>Shows the selected folder in the system's file manager.</summary>
	public class EditOpenWindowsExplorerCommand : Command {
		public override string MenuTitle { get { return "Open in File Manager"; } }
		public override string ToolTipText { get { return "Show the folder in the system's file manager"; } }
	}
}
