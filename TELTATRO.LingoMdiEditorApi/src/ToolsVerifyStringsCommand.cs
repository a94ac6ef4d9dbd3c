/*
 * Declares a command marked with the Tools command group, supplying only its menu title and
 * tooltip text.
 */
using TELTATRO.AppKit;

namespace TELTATRO.LingoMdiEditorApi
{
	[ToolsCommandGroup]
	public class ToolsVerifyStringsCommand : Command
	{
		#region Properties
		public override string MenuTitle { get { return "Verify..."; } }
		public override string ToolTipText { get { return "Verify"; } }
		#endregion
	}
}
