using TELTATRO.AppKit;

namespace TELTATRO.LingoDatabaseEditorKit
{
	/// <summary>Numbers the words of a dictionary, so that other dictionaries can synchronize from it.</summary>
	[ToolsCommandGroup]
	public class PatchDatabaseCommand : Command
	{
		public override string MenuTitle { get { return "Assign Sync IDs"; } }
		public override string ToolTipText { get { return "Number the dictionary's words for synchronizing"; } }
	}
}
