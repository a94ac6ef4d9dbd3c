using System;
using System.Windows.Forms;

using TELTATRO.AppKit;

namespace TELTATRO.XmlTextApi {
	/// <summary>Shows spaces and non-breaking spaces in the segment boxes as visible marks.</summary>
	[ViewCommandGroup]
	public class ViewToggleShowSpaceCommand : Command {
		public override string MenuTitle { get { return "Show &Spaces"; } }
		public override string ToolTipText { get { return "Show spaces and non-breaking spaces"; } }
		public override bool HighlightCheckedState { get { return true; } }
	}

	/// <summary>Copies the selection of a segment box with its tags, as XLIFF markup text.</summary>
	[EditCommandGroup]
	public class EditCopyXmlAsTextCommand : Command {
		public override string MenuTitle { get { return "Copy XML as Text"; } }
	}
}
