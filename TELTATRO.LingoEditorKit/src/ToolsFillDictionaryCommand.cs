/*
 * Tools menu command that fills a dictionary from an online translator.
 */
using TELTATRO.AppKit;

namespace TELTATRO.LingoEditorKit {
	[ToolsCommandGroup]
	public class ToolsFillDictionaryCommand : Command {
		public override string ToolTipText { get { return "Fill dictionary from Google translator"; } }
		public override string MenuTitle { get { return "Fill Dictionary"; } }
	}
} // end of namespace TELTATRO.LingoEditorKit
