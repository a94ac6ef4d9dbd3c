using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoFileBrowserKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoProjectEditorKit;
using TELTATRO.LingoProjectKit;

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

		#region The current project

		public const string FileListPaneName = "FileList";

		LingoProject mProject;
		int mClosingProject;

		public override IProject GetCurrentProject() {
			return mProject;
		}

		public override int WithinClosing {
			get { return base.WithinClosing + mClosingProject; }
		}

		/// <summary>A project file opens as the current project, with its editor and the File List; other files in the editor the factories pick.</summary>
		protected override Editor CreateEditor(IUrl url) {
			if (url.HasExtensionIn(LingoProject.Extension))
				return CreateProjectEditor(url);
			Editor editor = CreateFileEditor(url);
			if (editor == null)
				UA.ReportWarning(string.Format("There is no editor in Lingo for {0}.", url.ToUIString()));
			return editor;
		}

		/// <summary>The editor of a project's file or a database, from the editors' own factories; null when none opens it.</summary>
		Editor CreateFileEditor(IUrl url) {
			return null;
		}

		Editor CreateProjectEditor(IUrl url) {
			if (mProject == null || !mProject.SourceUrl.Equals(url)) {
				LingoProject project;
				try {
					project = LingoProject.Create(url);
				} catch (Exception e) when (e is IOException || e is XmlException || e is UnauthorizedAccessException) {
					UA.ReportWarning(string.Format("Unable to open the project {0}.\n\n{1}", url.ToUIString(), e.Message));
					return null;
				}
				if (!CloseProject())
					return null;
				mProject = project;
				ShowFileList();
			}
			var editor = new LingoProjectEditor(mProject);
			editor.OwnerEditor = this;
			editor.Open(new Url(mProject.SourceUrl) { Tag = mProject });
			return editor;
		}

		public override void CloseCurrentProject() {
			CloseProject();
		}

		/// <summary>Closes every open document and the File List, then the project; false when a document stays open.</summary>
		bool CloseProject() {
			if (mProject == null)
				return true;
			mClosingProject++;
			try {
				if (!CloseAllEditors())
					return false;
				Pane pane = PaneDock.FindPane(FileListPaneName);
				if (pane != null && !pane.PerformClose())
					return false;
				mProject.CurrentEditor = null;
				mProject = null;
				return true;
			} finally {
				mClosingProject--;
			}
		}

		/// <summary>Shows the File List pane, made on first use, listing the current project's files.</summary>
		void ShowFileList() {
			Pane pane = PaneDock.FindPane(FileListPaneName);
			if (pane == null) {
				pane = new Pane { Name = FileListPaneName, Title = "File List", Dock = DockStyle.Left };
				PaneDock.InstallPane(pane);
				LoadPaneView(pane);
			}
			var view = pane.View as LingoFileBrowserPaneView;
			if (view != null)
				view.Reload();
			pane.BringPaneToFrontAndFocus();
		}

		protected override IPaneView NewPaneView(Pane pane) {
			if (pane.Name == FileListPaneName)
				return new LingoFileBrowserPaneView();
			return base.NewPaneView(pane);
		}

		#endregion

		#region Getting Started

		/// <summary>At launch, the Getting Started wizard while its 'Show this dialog on launch' box is checked.</summary>
		public override void OnLaunched() {
			using (var wizard = new GettingStartedWizardDialog(GettingStartedUrls)) {
				if (!TELTATRO.CoreKit.Registry.SharedTorbeTra.GetBool(wizard.ShowOnceRegistryKey, true))
					return;
				if (wizard.ShowDialog(FindForm()) != DialogResult.OK)
					return;
				if (wizard.PropertyBag.GetString("attribute_Action") == TELTATRO.ControlsKit.GettingStartedDialogPage.ActionOpen)
					OnFileOpenCommand(new CommandContext(new FileOpenCommand(), this, null, false));
				else
					CommandRouter.TryInvoke(this, this, new FileNewCommand(), wizard.PropertyBag);
			}
		}

		static UrlList GettingStartedUrls {
			get {
				var urls = new UrlList();
				TELTATRO.AppKit.Application app = TELTATRO.AppKit.Application.Shared;
				if (app != null)
					foreach (Url url in new[] { app.GettingStartedGuideUrl, app.VideoTutorialsUrl })
						if (url != null)
							urls.Add(url);
				return urls;
			}
		}

		#endregion

		#region Commands

		public override bool OnCommand(CommandContext cc) {
			if (cc.Command is FileCloseProjectCommand)
				return OnFileCloseProjectCommand(cc);
			if (cc.Command is ViewOpenFileListCommand)
				return OnViewOpenFileListCommand(cc);
			if (cc.Command is ProjectPropertiesCommand)
				return OnProjectPropertiesCommand(cc);
			if (cc.Command is FileOpenThisFileCommand)
				return OnFileOpenThisFileCommand(cc);
			return base.OnCommand(cc);
		}

		bool OnFileCloseProjectCommand(CommandContext cc) {
			if (cc.InUpdate) {
				cc.Enabled = mProject != null;
				return true;
			}
			if (!CloseProject())
				cc.Aborted = true;
			return true;
		}

		bool OnViewOpenFileListCommand(CommandContext cc) {
			if (cc.InUpdate) {
				cc.Enabled = mProject != null;
				return true;
			}
			ShowFileList();
			return true;
		}

		bool OnProjectPropertiesCommand(CommandContext cc) {
			if (cc.InUpdate) {
				cc.Enabled = mProject != null;
				return true;
			}
			if (mProject.CurrentEditor != null)
				ActivateEditor(mProject.CurrentEditor);
			else
				OpenEditorForUrl(mProject.SourceUrl);
			return true;
		}

		/// <summary>A file named by the command (a log): in an editor of the program when one opens it, else in the system's program.</summary>
		bool OnFileOpenThisFileCommand(CommandContext cc) {
			var url = cc.Argument as IUrl;
			if (cc.InUpdate) {
				cc.Enabled = url != null;
				return true;
			}
			Editor editor = FindContainedEditor(url) ?? CreateFileEditor(url);
			if (editor == null) {
				if (!UA.TrySendFile("open", url))
					UA.ReportWarning(string.Format("No program opens {0}.", url.ToUIString()));
				return true;
			}
			if (editor.OwnerEditor == null)
				AddContainedEditor(editor);
			ActivateEditor(editor);
			return true;
		}

		#endregion
	}
}
