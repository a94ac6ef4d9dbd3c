/*
 * Tools command for filtering translation-memory entries by language pair. It is shown as a
 * 200-wide ComboBoxOneTime control.
 */
using TELTATRO.AppKit;
using System.Windows.Forms;

namespace TELTATRO.LingoEditorKit {
	[ToolsCommandGroup]
	public class ToolsChooseLanguagePairCommand : Command {
		public override string ToolTipText { get { return "Filter the translation memory entries based on language pair"; } }
		public override string MenuTitle { get { return "Choose language pair"; } }
		public override CommandControlType PrimaryControlType { get { return CommandControlType.ComboBoxOneTime; } }
		public override int Width { get { return 200; } }
	}
} // end of namespace TELTATRO.LingoEditorKit
