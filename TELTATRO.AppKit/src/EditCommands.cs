/*
 * Declares the standard edit commands and the file reload command. Each one sets only its menu
 * title, with & marking the access key, plus a shortcut or tooltip where given. Its group
 * attribute places it in the Edit or File menu. The commands carry no behaviour of their own: the
 * responder that handles them in OnCommand decides what they do.
 */
using System;
using System.Windows.Forms;

namespace TELTATRO.AppKit {
	[EditCommandGroup]
	public class EditCutCommand : Command {
		public override string MenuTitle { get { return "Cu&t"; } }
		public override Keys ShortcutKeys { get { return Keys.Control | Keys.X; } }
	}

	[EditCommandGroup]
	public class EditCopyCommand : Command {
		public override string MenuTitle { get { return "&Copy"; } }
		public override Keys ShortcutKeys { get { return Keys.Control | Keys.C; } }
	}

	[EditCommandGroup]
	public class EditPasteCommand : Command {
		public override string MenuTitle { get { return "&Paste"; } }
		public override Keys ShortcutKeys { get { return Keys.Control | Keys.V; } }
	}

	[EditCommandGroup]
	public class EditNewCommand : Command {
		public override string MenuTitle { get { return "&New"; } }
		public override string ToolTipText { get { return "Add a new entry"; } }
	}

	[EditCommandGroup]
	public class EditDeleteCommand : Command {
		public override string MenuTitle { get { return "&Delete"; } }
		/// <summary>
		/// This is a bare Delete key: MdiEditor.LookupAccelerator uses it up whenever a responder
		/// has this command enabled.
		/// </summary>
		public override Keys ShortcutKeys { get { return Keys.Delete; } }
	}

	[EditCommandGroup]
	public class EditMoveUpCommand : Command {
		public override string MenuTitle { get { return "Move &Up"; } }
		/// <summary>
		/// The tooltip names the shortcut in its own text, since ToolTipText is set separately from
		/// ShortcutKeys.
		/// </summary>
		public override string ToolTipText { get { return "Previous segment (Ctrl+Up)"; } }
		public override Keys ShortcutKeys { get { return Keys.Control | Keys.Up; } }
	}

	[EditCommandGroup]
	public class EditMoveDownCommand : Command {
		public override string MenuTitle { get { return "Move Do&wn"; } }
		public override string ToolTipText { get { return "Next segment (Ctrl+Down)"; } }
		public override Keys ShortcutKeys { get { return Keys.Control | Keys.Down; } }
	}

	/// <summary>Reads the editor's file again, dropping unsaved changes.</summary>
	[FileCommandGroup]
	public class FileReloadCommand : Command {
		public override string MenuTitle { get { return "&Reload"; } }
	}
}
