/*
 * Declares the file browser's commands as Command subclasses that supply only menu titles, tool
 * tips and the F2 shortcut. FileBrowser and FileBrowserListView pick them out by type in their
 * OnCommand methods and do the work.
 */
using System;
using System.Windows.Forms;

using TELTATRO.AppKit;

namespace TELTATRO.FileBrowserKit {
	public class ViewOpenSelectionCommand : Command {
		public override string MenuTitle { get { return "&Open"; } }
		public override string ToolTipText { get { return "Open the selected files"; } }
	}

	/// <summary>Opens the selected file in the editor its argument (an OpenAs value) names.</summary>
	public class FileOpenWithCommand : Command {
		public override string MenuTitle { get { return "Open With"; } }
	}

	public class EditPropertiesCommand : Command {
		public override string MenuTitle { get { return "P&roperties..."; } }
		public override string ToolTipText { get { return "Show and edit the properties of the selected file"; } }
	}

	/// <summary>
	/// Handled by FileBrowserListView, which turns the selected row's label into an edit box.
	/// </summary>
	public class EditRenameCommand : Command {
		public override string MenuTitle { get { return "Re&name"; } }
		public override Keys ShortcutKeys { get { return Keys.F2; } }
	}

	public class TreeToggleExpandCommand : Command {
		public override string MenuTitle { get { return "&Expand"; } }
	}

	/// <summary>
	/// Handled by the same FileBrowser method as the plain toggle, which tells the two apart by
	/// type.
	/// </summary>
	public class TreeToggleExpandDeepCommand : Command {
		public override string MenuTitle { get { return "Expand &All"; } }
	}
}
