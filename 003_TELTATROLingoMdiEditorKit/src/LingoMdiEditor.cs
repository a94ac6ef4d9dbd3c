using System;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoMdiEditorApi;

namespace TELTATRO.LingoMdiEditorKit {
	[FileCommandGroup]
	public class FileCloseProjectCommand : Command {
		public override string MenuTitle { get { return "Close Project"; } }
		public override string ToolTipText { get { return "Close the current project"; } }
	}

	/// <summary>
	/// Lingo's main window: the project, its File List and panes, and a tab for each open file.
	/// </summary>
	public partial class LingoMdiEditor : MdiEditor {
		protected override void BuildMenus() {
			AddToMenu("&File", new FileNewCommand { Caption = "&New Project..." }, new FileOpenCommand(), new FileCloseProjectCommand(), null,
				new FileSaveCommand(), new FileCloseCommand(), null,
				new FileCreateBundleCommand(), new FileMergeBundleCommand(), new FileSendForReviewCommand(), new FileExportProjectCommand(), null,
				new FileExitCommand());
			AddToMenu("&Edit", new EditUndoCommand(), new EditRedoCommand(), null,
				new EditCopySourceCommand(), new EditRetrieveTagCommand(), new EditInsertTranslationCommand(),
				new EditInsertTranslationMoveDownCommand(), new EditInsertTranslationMoveUpCommand(), null,
				new EditJoinSegmentsCommand(), new EditSplitSegmentCommand(), null,
				new EditRetrieveSuggestionCommand(), new EditRetrieveDictionaryTermCommand(), new EditRetrieveTermbaseTermCommand(),
				new EditTranslateSelectionCommand(), new EditTranslateTitleCommand());
			AddToMenu("&View", new ViewOpenFileListCommand(), new ViewOpenSuggestionsPaneCommand(), new ViewOpenDictionaryPaneCommand(),
				new ViewOpenTermbasePaneCommand(), new ViewOpenDatabaseSegmentEditPaneCommand(), null,
				new ViewOpenIndexEditorCommand(), new ViewOpenConceptEditorCommand(), null,
				new ViewToggleGridViewColorsCommand(), new ViewTogglePreviewModeCommand(), null,
				new NavigateFirstPageCommand(), new NavigatePreviousPageCommand(), new NavigateNextPageCommand(), new NavigateLastPageCommand());
			AddToMenu("&Project", new ProjectPropertiesCommand(), new ProjectRunDiffCommand(), new ProjectUpdateTopicsCommand());
			AddToMenu("&Tools", new ToolsComputeStatisticsCommand(), null,
				new ToolsUploadStringsCommand(), new ToolsUploadAllStringsCommand(), null,
				new ToolsUploadTermbaseTermCommand(), new ToolsQuickAddTermbaseTermsCommand(), new ToolsManageTermbasesCommand(),
				new ToolsImportTBXCommand(), new ToolsExportTBXCommand(), null,
				new ToolsImportTMXCommand(), new ToolsExportTMXCommand());
			AddSubmenu(new MenuTranslationMemoryCommand(), new ToolsPickProviderCommand(), new ToolsInstallDatabaseCommand(),
				new ToolsUpdateDatabaseCommand(), new EditDatabaseCommand(), null,
				new ToolsSuggestStringsCommand(), new ToolsVerifyStringsCommand(), new ToolsSuggestProjectStringsCommand(), new ToolsUploadProjectStringsCommand());
			AddToToolBar(new FileNewCommand { Caption = "New Project" }, new FileOpenCommand { Caption = "Open" }, new FileSaveCommand { Caption = "Save" }, null,
				new ViewOpenFileListCommand(), new ProjectPropertiesCommand(), new ToolsComputeStatisticsCommand());
		}

		/// <summary>The Translate menu's commands (LingoMdiEditorTranslationMemory.cs).</summary>
		partial void OnTranslationMemoryCommand(CommandContext cc, ref bool handled);

		public override bool OnCommand(CommandContext cc) {
			bool handled = false;
			OnTranslationMemoryCommand(cc, ref handled);
			return handled || base.OnCommand(cc);
		}

		protected override string OpenFileFilter {
			get { return "Lingo files (*.liproj;*.lidb;*.litdb;*.mcddb)|*.liproj;*.lidb;*.litdb;*.mcddb|All files (*.*)|*.*"; }
		}
	}
}
