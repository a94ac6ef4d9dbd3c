/*
 * Declares the shared menu commands as classes that carry only their menu text, shortcut and
 * tooltip; the group attributes file them under File, Edit or View. What a command does is decided
 * by the responder whose OnCommand recognises its type, as SimpleTextEditor does for
 * FileSaveCommand. In menu titles, "&" marks the access-key letter and "..." marks a command that
 * asks for more input first.
 */
using System.Windows.Forms;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit {
	[FileCommandGroup]
	public class FileNewCommand : Command {
		public override string MenuTitle { get { return "&New..."; } }
		/// <summary>
		/// Shortcuts combine a key with a modifier by bitwise OR, so Keys.N | Keys.Control is
		/// Ctrl+N.
		/// </summary>
		public override Keys ShortcutKeys { get { return Keys.N | Keys.Control; } }
	}

	[FileCommandGroup]
	public class FileOpenCommand : Command {
		public override string MenuTitle { get { return "&Open..."; } }
		public override Keys ShortcutKeys { get { return Keys.O | Keys.Control; } }
		public override string ToolTipText { get { return "Open a file"; } }
	}

	[FileCommandGroup]
	public class FileSaveCommand : Command {
		public override string MenuTitle { get { return "&Save"; } }
		public override Keys ShortcutKeys { get { return Keys.S | Keys.Control; } }
		public override string ToolTipText { get { return "Save the current file"; } }
	}

	[FileCommandGroup]
	public class FileSaveToCommand : Command {
		/// <summary>
		/// Has no shortcut key, unlike Save.
		/// </summary>
		public override string MenuTitle { get { return "Save &To..."; } }
		public override string ToolTipText { get { return "Save the current file's translation to another place"; } }
	}

	[FileCommandGroup]
	public class FileCloseCommand : Command {
		public override string MenuTitle { get { return "&Close"; } }
		/// <summary>
		/// Ctrl+F4 closes the current document, while Exit below has no shortcut.
		/// </summary>
		public override Keys ShortcutKeys { get { return Keys.F4 | Keys.Control; } }
	}

	[FileCommandGroup]
	public class FilePropertiesCommand : Command {
		public override string MenuTitle { get { return "P&roperties..."; } }
		public override string ToolTipText { get { return "Show the file's properties"; } }
	}

	[FileCommandGroup]
	public class FileExitCommand : Command {
		public override string MenuTitle { get { return "E&xit"; } }
	}

	[EditCommandGroup]
	public class EditUndoCommand : Command {
		public override string MenuTitle { get { return "&Undo"; } }
		public override Keys ShortcutKeys { get { return Keys.Z | Keys.Control; } }
	}

	[EditCommandGroup]
	public class EditRedoCommand : Command {
		public override string MenuTitle { get { return "&Redo"; } }
		public override Keys ShortcutKeys { get { return Keys.Y | Keys.Control; } }
	}

	[EditCommandGroup]
	public class EditFindCommand : Command {
		public override string MenuTitle { get { return "&Find and Replace..."; } }
		public override Keys ShortcutKeys { get { return Keys.F | Keys.Control; } }
	}

	[ViewCommandGroup]
	public class ViewRefreshCommand : Command {
		public override string MenuTitle { get { return "&Refresh"; } }
	}

	/// <summary>Opens the guide or web page given as its argument.</summary>
	public class HelpOpenUrlCommand : Command {
		public override string MenuTitle { get { return "Open"; } }
	}

	/// <summary>
	/// The Help commands carry no group attribute, unlike the File, Edit and View commands above.
	/// </summary>
	public class HelpAboutCommand : Command {
		public override string MenuTitle { get { return "&About..."; } }
	}

	public class HelpEnterLicenseKeyCommand : Command {
		public override string MenuTitle { get { return "Enter License &Key..."; } }
	}
}
