using System;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoProjectKit;
using TELTATRO.LingoTermbaseKit;
using TELTATRO.TextUtilitiesKit;

namespace TELTATRO.LingoMdiEditorKit {
	[FileCommandGroup]
	public class FileCloseProjectCommand : Command {
		public override string MenuTitle { get { return "Close Project"; } }
		public override string ToolTipText { get { return "Close the current project"; } }
	}

	/// <summary>
	/// Lingo's main window: the project, its File List and panes, and a tab for each open file.
	/// </summary>
	public class LingoMdiEditor : MdiEditor {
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

		protected override string OpenFileFilter {
			get { return "Lingo files (*.liproj;*.lidb;*.litdb;*.mcddb)|*.liproj;*.lidb;*.litdb;*.mcddb|All files (*.*)|*.*"; }
		}

		public override bool OnCommand(CommandContext cc) {
			if (OnTermbaseCommand(cc))
				return true;
			return base.OnCommand(cc);
		}

		#region Termbases

		const string TermbaseFilter = "Lingo termbases (*.litdb)|*.litdb|All files (*.*)|*.*";
		const string TbxFilter = "TBX files (*.tbx)|*.tbx|All files (*.*)|*.*";

		TermbaseAdminController mTermbaseAdminController;

		public override ITermbaseAdminController TermbaseAdminController {
			get { return mTermbaseAdminController ?? (mTermbaseAdminController = new TermbaseAdminController()); }
		}

		Termbase OpenTermbase(IUrl url) {
			return ((TermbaseAdminController)TermbaseAdminController).GetTermbase(url);
		}

		bool OnTermbaseCommand(CommandContext cc) {
			if (cc.Command is ToolsManageTermbasesCommand)
				return OnToolsManageTermbasesCommand(cc);
			if (cc.Command is ToolsImportTBXCommand)
				return OnToolsImportTBXCommand(cc);
			if (cc.Command is ToolsExportTBXCommand)
				return OnToolsExportTBXCommand(cc);
			if (cc.Command is ToolsUploadTermbaseTermCommand || cc.Command is ToolsQuickAddTermbaseTermsCommand)
				return OnToolsQuickAddTermbaseTermsCommand(cc);
			return false;
		}

		bool OnToolsManageTermbasesCommand(CommandContext cc) {
			if (cc.InUpdate)
				return true;
			using (var dialog = new ManageTermbasesDialog { TermbaseAdminController = TermbaseAdminController })
				dialog.Run(this);
			return true;
		}

		/// <summary>A file chosen by the user, null when cancelled.</summary>
		string ChooseFile(FileDialog dialog) {
			using (dialog)
				return dialog.ShowDialog(FindForm()) == DialogResult.OK ? dialog.FileName : null;
		}

		/// <summary>Imports a TBX file into a termbase, existing or new; a new one is referenced.</summary>
		bool OnToolsImportTBXCommand(CommandContext cc) {
			if (cc.InUpdate)
				return true;
			string tbx = ChooseFile(new OpenFileDialog { Filter = TbxFilter, Title = "Import TBX-Basic" });
			if (tbx == null)
				return true;
			string file = ChooseFile(new SaveFileDialog { Filter = TermbaseFilter, DefaultExt = Termbase.Extension, OverwritePrompt = false, Title = "Import into Termbase" });
			if (file == null)
				return true;
			try {
				IUrl url = new Url(file);
				int count = OpenTermbase(url).ImportTbx(new Url(tbx));
				TermbaseAdminController.AddTermbase(url);
				UA.ConfirmOK(string.Format("{0} entries were imported into {1}.", count, url.Name));
			} catch (Exception e) {
				UA.ReportWarning(string.Format("Unable to import {0}.\n\n{1}", tbx, e.Message));
			}
			return true;
		}

		bool OnToolsExportTBXCommand(CommandContext cc) {
			if (cc.InUpdate)
				return true;
			string file = ChooseFile(new OpenFileDialog { Filter = TermbaseFilter, Title = "Export Termbase" });
			if (file == null)
				return true;
			string tbx = ChooseFile(new SaveFileDialog { Filter = TbxFilter, DefaultExt = "tbx", Title = "Export to TBX-Basic" });
			if (tbx == null)
				return true;
			try {
				int count = OpenTermbase(new Url(file)).ExportTbx(new Url(tbx));
				UA.ConfirmOK(string.Format("{0} entries were exported to {1}.", count, tbx));
			} catch (Exception e) {
				UA.ReportWarning(string.Format("Unable to export {0}.\n\n{1}", file, e.Message));
			}
			return true;
		}

		/// <summary>Adds term pairs typed in, in the current project's languages, to a referenced termbase.</summary>
		bool OnToolsQuickAddTermbaseTermsCommand(CommandContext cc) {
			if (cc.InUpdate) {
				cc.Enabled = TermbaseAdminController.Count > 0;
				return true;
			}
			LingoProject project = GetCurrentProject() as LingoProject;
			using (var dialog = new AddMultipleTermsDialog()) {
				dialog.TermbaseAdminController = TermbaseAdminController;
				dialog.SourceContext = TokenizedString.Empty;
				dialog.TargetContext = TokenizedString.Empty;
				dialog.Language1 = project != null ? project.SourceLanguage : Registry.Shared.GetString("DefaultLanguages/SourceLanguage", "en");
				dialog.Language2 = project != null ? project.Language : Registry.Shared.GetString("DefaultLanguages/TargetLanguage", "ja");
				if (dialog.Run(this) != DialogResult.OK)
					return true;
				for (int i = 0; i < dialog.SourceTerms.Count && i < dialog.TargetTerms.Count; i++) {
					dialog.DestinationTermbase.Add(new TermbaseTerm(dialog.Language1, TokenizedString.CreateFromTagged(dialog.SourceTerms[i]).DisplayString, null),
						new TermbaseTerm(dialog.Language2, TokenizedString.CreateFromTagged(dialog.TargetTerms[i]).DisplayString, null));
				}
			}
			return true;
		}

		#endregion
	}
}
