using System;
using System.Windows.Forms;

using TELTATRO.AlignMdiEditorApi;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoMdiEditorApi;

namespace B3.AlignMdiEditorKit {
	/// <summary>
	/// Align's main window: align projects side by side, with the File Map and a Translate menu.
	/// </summary>
	public class AlignMdiEditor : MdiEditor {
		protected override void BuildMenus() {
			AddToMenu("&File", new FileAlignProjectCommand(), new FileOpenCommand(), new FileSaveCommand(), new FileCloseCommand(), null, new FileExitCommand());
			AddToMenu("&Edit", new EditUndoCommand(), new EditRedoCommand(), null,
				new EditAlignShiftUpCommand(), new EditAlignShiftDownCommand(), new EditAlignSwapCellsCommand(),
				new EditAddCellCommand(), new EditRemoveCellCommand(), new EditSplitSegmentCommand(), new EditJoinSegmentsCommand());
			AddToMenu("&View", new ViewOpenFileMapCommand());
			AddToMenu("&Tools", new ToolsUploadStringsCommand(), new ToolsUploadAllStringsCommand());
			AddSubmenu(new MenuTranslationMemoryCommand(), new ToolsPickProviderCommand(), new ToolsInstallDatabaseCommand());
			AddToToolBar(new FileAlignProjectCommand(), new FileOpenCommand { Caption = "Open" }, new FileSaveCommand { Caption = "Save" }, null,
				new EditAlignShiftUpCommand(), new EditAlignShiftDownCommand(), new EditAlignSwapCellsCommand(), new EditAddCellCommand(),
				new EditRemoveCellCommand(), new EditSplitSegmentCommand(), new EditJoinSegmentsCommand(), null,
				new ViewFilterFilesCommand());
		}

		protected override string OpenFileFilter {
			get { return "Align projects (*.lialign)|*.lialign|All files (*.*)|*.*"; }
		}
	}
}
