/*
 * Tools menu command for setting up which dictionaries are referenced.
 */
using TELTATRO.AppKit;

namespace TELTATRO.LingoEditorKit {
	[ToolsCommandGroup]
	public class ToolsSetupDictionariesCommand : Command {
		public override string ToolTipText { get { return "Setup dictionaries to reference"; } }
		public override string MenuTitle { get { return "Setup dictionaries..."; } }
	}
} // end of namespace TELTATRO.LingoEditorKit
