/*
 * Runs the main window with at most one open LingoProject, held in mProject. A .liproj file opens
 * through CreateEditor and CreateProjectEditor. The new project is loaded before the old one is
 * closed, and the switch happens only when CloseProject succeeds. CloseProject closes every
 * document, the Project tab last, then the File List pane. While it runs, mClosingProject raises
 * WithinClosing. OnCommand routes each command to a handler. Each handler sets the enabled state
 * when cc.InUpdate, and otherwise runs. Termbase commands share one TermbaseAdminController, made
 * lazily.
 */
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
using TELTATRO.LingoTermbaseKit;
using TELTATRO.TextUtilitiesKit;

namespace TELTATRO.LingoMdiEditorKit
{
  /// <summary>
  /// Lingo's main window: the project, its File List and panes, and a tab for each open file.
  /// </summary>
  public partial class LingoMdiEditor : LingoTranslationMemoryInterfaceKit.TranslationMemoryMdiEditor
  {
    protected override void BuildMenus()
    {
      // The toolbar below repeats some of these command types with shorter captions.
      AddToMenu("&File", new FileNewCommand { Caption = "&New Project..." }, new FileOpenCommand(), null,
        new FileSaveCommand(), new FileSaveToCommand(), new FileCloseCommand(), null,
        new FileCreateBundleCommand(), new FileMergeBundleCommand(), new FileSendForReviewCommand(), new FileExportProjectCommand(), null,
        new FileExitCommand());
      AddToMenu("&Edit", new EditUndoCommand(), new EditRedoCommand(), new EditFindCommand(), null,
        new EditCopySourceCommand(), new EditRetrieveTagCommand(), new EditInsertTranslationCommand(),
        new EditInsertTranslationMoveDownCommand(), new EditInsertTranslationMoveUpCommand(), null,
        new EditJoinSegmentsCommand(), new EditSplitSegmentCommand(), null,
        new EditRetrieveSuggestionCommand(), new EditRetrieveDictionaryTermCommand(), new EditRetrieveTermbaseTermCommand());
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
        new ToolsImportTMXCommand(), new ToolsExportTMXCommand(), null,
        new TELTATRO.LingoEditorKit.ToolsSetupDictionariesCommand());
      AddSubmenu(new MenuTranslationMemoryCommand(), new ToolsPickProviderCommand(), new ToolsInstallDatabaseCommand(),
        new ToolsUpdateDatabaseCommand(), new EditDatabaseCommand(), null,
        new ToolsSuggestStringsCommand(), new ToolsVerifyStringsCommand(), new ToolsSuggestProjectStringsCommand(), new ToolsUploadProjectStringsCommand());
      AddToToolBar(new FileNewCommand { Caption = "New Project" }, new FileOpenCommand { Caption = "Open" }, new FileSaveCommand { Caption = "Save" }, null,
        new ViewOpenFileListCommand(), new ProjectPropertiesCommand(), new ToolsComputeStatisticsCommand());
    }

    protected override string OpenFileFilter
    {
      // Project and database files share one filter entry; All files is the second choice.
      get { return "Lingo files (*.liproj;*.lidb;*.litdb;*.mcddb)|*.liproj;*.lidb;*.litdb;*.mcddb|All files (*.*)|*.*"; }
    }

    #region The current project

    public const string FileListPaneName = "FileList";

    /// <summary>
    /// Null while no project is open; set only in CreateProjectEditor and cleared only in
    /// CloseProject.
    /// </summary>
    LingoProject mProject;
    /// <summary>
    /// Raised and lowered in a try/finally, so it returns to its previous value even when a close
    /// fails or throws.
    /// </summary>
    int mClosingProject;

    public override IProject GetCurrentProject()
    {
      return mProject;
    }

    public override int WithinClosing
    {
      // Nonzero while the project is closing, as well as whenever the base count is.
      get { return base.WithinClosing + mClosingProject; }
    }

    /// <summary>A project file opens as the current project, with its editor and the File List; other files in the editor the factories pick.</summary>
    protected override Editor CreateEditor(IUrl url)
    {
      // Project files never reach the file editors below.
      if (url.HasExtensionIn(LingoProject.Extension))
        return CreateProjectEditor(url);
      Editor editor;
      try
      {
        // Only XmlException is caught here: the user is warned and no tab opens.
        editor = CreateFileEditor(url);
      }
      catch (XmlException e)
      {
        // A file whose XML is broken is fixed first, in the Correction Editor.
        UA.ReportWarning(string.Format("{0} is not well-formed XML, so it cannot be translated until it is fixed: open its copy in the Source folder with Open With > Text Editor.\n\n{1}", url.Name, e.Message));
        return null;
      }
      // Null when no database editor takes the file, no project is open, or no editor opens it.
      if (editor == null)
        UA.ReportWarning(string.Format("There is no editor in Lingo for {0}.", url.ToUIString()));
      return editor;
    }

    /// <summary>The editor of a project's file or a database, from the editors' own factories; null when none opens it.</summary>
    Editor CreateFileEditor(IUrl url)
    {
      // Databases are tried first and open even with no project; every other file needs the
      // current project.
      Editor database = LingoEditorKit.LingoDatabaseEditor.CreateEditor(url);
      if (database != null)
        return OpenDatabaseEditor(database, url);
      if (mProject == null)
        return null;
      // A viewer editor takes precedence over the LingoEditor factory.
      Editor editor = CreateViewerEditor(url) ?? LingoEditorKit.LingoEditor.CreateEditor(url, mProject);
      var lingo = editor as LingoEditorKit.LingoEditor;
      if (lingo != null)
      {
        // Sized as its tab will be: the grids lay out their columns from their width.
        lingo.Size = ClientSize;
        // Owned before it opens, so that it finds the main window's translation memory.
        lingo.OwnerEditor = this;
        // Only a LingoEditor is sized, owned, initialized and opened here; other editors are
        // returned as their factories made them.
        lingo.Init();
        lingo.Open(url);
      }
      return editor;
    }

    Editor CreateProjectEditor(IUrl url)
    {
      // Opening the current project's own file again does not reload or close anything; it only
      // makes a new project editor.
      if (mProject == null || !mProject.SourceUrl.Equals(url))
      {
        LingoProject project;
        try
        {
          // Loaded before CloseProject, so a file that fails to load leaves the open project as it
          // is.
          project = LingoProject.Create(url);
        }
        catch (Exception e) when (e is IOException || e is XmlException || e is UnauthorizedAccessException)
        {
          UA.ReportWarning(string.Format("Unable to open the project {0}.\n\n{1}", url.ToUIString(), e.Message));
          return null;
        }
        // If a document refuses to close, the newly loaded project is dropped and the current one
        // stays.
        if (!CloseProject())
          return null;
        mProject = project;
        ShowFileList();
      }
      var editor = new LingoProjectEditor(mProject);
      editor.OwnerEditor = this;
      // The project goes with the URL in its Tag.
      editor.Open(new Url(mProject.SourceUrl) { Tag = mProject });
      return editor;
    }

    public override void CloseCurrentProject()
    {
      CloseProject();
    }

    /// <summary>Closes every open document, the Project tab last, so a Cancel at a document's question (at File > Exit too) leaves the project with its tabs.</summary>
    public override bool CloseAllEditors()
    {
      // OrderBy puts false before true, so other editors close first and the project editor last.
      // It buffers the list before the first close, so closing does not disturb the loop. The
      // first refusal stops the loop, and editors already closed stay closed.
      foreach (Editor editor in ContainedEditors.OrderBy(e => e is LingoProjectEditor))
        if (!CloseEditor(editor))
          return false;
      return true;
    }

    /// <summary>Closes every open document, the Project tab last, and the File List, then the project; false when a document stays open.</summary>
    bool CloseProject()
    {
      if (mProject == null)
        return true;
      mClosingProject++;
      try
      {
        if (!CloseAllEditors())
          return false;
        // The File List closes after the documents, and its PerformClose can still refuse.
        Pane pane = PaneDock.FindPane(FileListPaneName);
        if (pane != null && !pane.PerformClose())
          return false;
        // The project's CurrentEditor is cleared before the project is dropped.
        mProject.CurrentEditor = null;
        mProject = null;
        return true;
      }
      finally
      {
        mClosingProject--;
      }
    }

    /// <summary>Shows the File List pane, made on first use, listing the current project's files.</summary>
    void ShowFileList()
    {
      Pane pane = PaneDock.FindPane(FileListPaneName);
      // The pane is made and installed once; later calls reuse it and only reload its view for the
      // current project.
      if (pane == null)
      {
        pane = new Pane { Name = FileListPaneName, Title = "File List", Dock = DockStyle.Left };
        PaneDock.InstallPane(pane);
        LoadPaneView(pane);
      }
      var view = pane.View as LingoFileBrowserPaneView;
      if (view != null)
        view.Reload();
      pane.BringPaneToFrontAndFocus();
    }

    protected override IPaneView NewPaneView(Pane pane)
    {
      // The File List pane gets the file browser view; all other panes get theirs from the base.
      if (pane.Name == FileListPaneName)
        return new LingoFileBrowserPaneView();
      return base.NewPaneView(pane);
    }

    #endregion

    #region Getting Started

    /// <summary>At launch, the Getting Started wizard while its 'Show this dialog on launch' box is checked.</summary>
    public override void OnLaunched()
    {
      using (var wizard = new GettingStartedWizardDialog(GettingStartedUrls))
      {
        // The setting defaults to true, so the wizard shows when it has never been saved; it is
        // read before the wizard is shown.
        if (!TELTATRO.CoreKit.Registry.SharedTorbeTra.GetBool(wizard.ShowOnceRegistryKey, true))
          return;
        if (wizard.ShowDialog(FindForm()) != DialogResult.OK)
          return;
        // An Open action runs the same handler as File > Open; any other action sends
        // FileNewCommand with the wizard's property bag.
        if (wizard.PropertyBag.GetString("attribute_Action") == TELTATRO.ControlsKit.GettingStartedDialogPage.ActionOpen)
          OnFileOpenCommand(new CommandContext(new FileOpenCommand(), this, null, false));
        else
          CommandRouter.TryInvoke(this, this, new FileNewCommand(), wizard.PropertyBag);
      }
    }

    static UrlList GettingStartedUrls
    {
      get
      {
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

    public override bool OnCommand(CommandContext cc)
    {
      // Single commands are checked first, then the groups in order; the first handler that
      // returns true ends routing, and the base gets what is left.
      if (cc.Command is ViewOpenFileListCommand)
        return OnViewOpenFileListCommand(cc);
      if (cc.Command is ProjectPropertiesCommand)
        return OnProjectPropertiesCommand(cc);
      if (cc.Command is FileOpenThisFileCommand)
        return OnFileOpenThisFileCommand(cc);
      if (OnProjectCommand(cc) || OnViewsCommand(cc))
        return true;
      if (OnTermbaseCommand(cc) || OnTranslationMemoryCommand(cc) || OnPaneCommand(cc))
        return true;
      if (OnBundlesCommand(cc) || OnFindCommand(cc))
        return true;
      return base.OnCommand(cc);
    }

    bool OnViewOpenFileListCommand(CommandContext cc)
    {
      if (cc.InUpdate)
      {
        // In update, the handler only sets the enabled state: enabled while a project is open.
        cc.Enabled = mProject != null;
        return true;
      }
      ShowFileList();
      return true;
    }

    bool OnProjectPropertiesCommand(CommandContext cc)
    {
      if (cc.InUpdate)
      {
        cc.Enabled = mProject != null;
        return true;
      }
      // An existing project editor is brought forward; otherwise the project file is opened again.
      if (mProject.CurrentEditor != null)
        ActivateEditor(mProject.CurrentEditor);
      else
        OpenEditorForUrl(mProject.SourceUrl);
      return true;
    }

    /// <summary>A file named by the command (a log): in an editor of the program when one opens it, else in the system's program.</summary>
    bool OnFileOpenThisFileCommand(CommandContext cc)
    {
      var url = cc.Argument as IUrl;
      if (cc.InUpdate)
      {
        cc.Enabled = url != null;
        return true;
      }
      // An editor already open for the file is reused. Otherwise it is built with
      // CreateFileEditor, which skips CreateEditor's warnings. With no editor, the file goes to
      // the system's "open" action.
      Editor editor = FindContainedEditor(url) ?? CreateFileEditor(url);
      if (editor == null)
      {
        if (!UA.TrySendFile("open", url))
          UA.ReportWarning(string.Format("No program opens {0}.", url.ToUIString()));
        return true;
      }
      // Editors that already have an owner are not added again.
      if (editor.OwnerEditor == null)
        AddContainedEditor(editor);
      ActivateEditor(editor);
      return true;
    }

    #endregion

    #region Termbases

    const string TermbaseFilter = "Lingo termbases (*.litdb)|*.litdb|All files (*.*)|*.*";
    const string TbxFilter = "TBX files (*.tbx)|*.tbx|All files (*.*)|*.*";

    TermbaseAdminController mTermbaseAdminController;

    public override ITermbaseAdminController TermbaseAdminController
    {
      // Made on first use and kept for the life of the window.
      get { return mTermbaseAdminController ?? (mTermbaseAdminController = new TermbaseAdminController()); }
    }

    Termbase OpenTermbase(IUrl url)
    {
      // The cast holds because the property returns the field.
      return ((TermbaseAdminController)TermbaseAdminController).GetTermbase(url);
    }

    bool OnTermbaseCommand(CommandContext cc)
    {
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

    bool OnToolsManageTermbasesCommand(CommandContext cc)
    {
      if (cc.InUpdate)
        return true;
      using (var dialog = new ManageTermbasesDialog { TermbaseAdminController = TermbaseAdminController })
        dialog.Run(this);
      return true;
    }

    /// <summary>A file chosen by the user, null when cancelled.</summary>
    string ChooseFile(FileDialog dialog)
    {
      // Disposes the dialog it is given, so callers pass a new one each time.
      using (dialog)
        return dialog.ShowDialog(FindForm()) == DialogResult.OK ? dialog.FileName : null;
    }

    /// <summary>Imports a TBX file into a termbase, existing or new; a new one is referenced.</summary>
    bool OnToolsImportTBXCommand(CommandContext cc)
    {
      if (cc.InUpdate)
        return true;
      string tbx = ChooseFile(new OpenFileDialog { Filter = TbxFilter, Title = "Import TBX-Basic" });
      if (tbx == null)
        return true;
      // OverwritePrompt is off because an existing termbase may be chosen to import into.
      string file = ChooseFile(new SaveFileDialog { Filter = TermbaseFilter, DefaultExt = Termbase.Extension, OverwritePrompt = false, Title = "Import into Termbase" });
      if (file == null)
        return true;
      try
      {
        IUrl url = new Url(file);
        int count = OpenTermbase(url).ImportTbx(new Url(tbx));
        TermbaseAdminController.AddTermbase(url);
        UA.ConfirmOK(string.Format("{0} entries were imported into {1}.", count, url.Name));
      }
      catch (Exception e)
      {
        UA.ReportWarning(string.Format("Unable to import {0}.\n\n{1}", tbx, e.Message));
      }
      return true;
    }

    bool OnToolsExportTBXCommand(CommandContext cc)
    {
      if (cc.InUpdate)
        return true;
      string file = ChooseFile(new OpenFileDialog { Filter = TermbaseFilter, Title = "Export Termbase" });
      if (file == null)
        return true;
      string tbx = ChooseFile(new SaveFileDialog { Filter = TbxFilter, DefaultExt = "tbx", Title = "Export to TBX-Basic" });
      if (tbx == null)
        return true;
      try
      {
        int count = OpenTermbase(new Url(file)).ExportTbx(new Url(tbx));
        UA.ConfirmOK(string.Format("{0} entries were exported to {1}.", count, tbx));
      }
      catch (Exception e)
      {
        UA.ReportWarning(string.Format("Unable to export {0}.\n\n{1}", file, e.Message));
      }
      return true;
    }

    /// <summary>Adds term pairs typed in, in the current project's languages, to a referenced termbase.</summary>
    bool OnToolsQuickAddTermbaseTermsCommand(CommandContext cc)
    {
      if (cc.InUpdate)
      {
        // Enabled only while some termbase is referenced.
        cc.Enabled = TermbaseAdminController.Count > 0;
        return true;
      }
      LingoProject project = GetCurrentProject() as LingoProject;
      using (var dialog = new AddMultipleTermsDialog())
      {
        dialog.TermbaseAdminController = TermbaseAdminController;
        dialog.SourceContext = TokenizedString.Empty;
        dialog.TargetContext = TokenizedString.Empty;
        // The project's languages when one is open; otherwise the settings, defaulting to en and
        // ja.
        dialog.Language1 = project != null ? project.SourceLanguage : Registry.Shared.GetString("DefaultLanguages/SourceLanguage", "en");
        dialog.Language2 = project != null ? project.Language : Registry.Shared.GetString("DefaultLanguages/TargetLanguage", "ja");
        if (dialog.Run(this) != DialogResult.OK)
          return true;
        // Pairs run to the shorter list: with 3 source and 2 target terms, 2 pairs are added and
        // the third source term is dropped.
        for (int i = 0; i < dialog.SourceTerms.Count && i < dialog.TargetTerms.Count; i++)
        {
          // Tagged input is flattened to its display text before it is stored.
          dialog.DestinationTermbase.Add(new TermbaseTerm(dialog.Language1, TokenizedString.CreateFromTagged(dialog.SourceTerms[i]).DisplayString, null),
            new TermbaseTerm(dialog.Language2, TokenizedString.CreateFromTagged(dialog.TargetTerms[i]).DisplayString, null));
        }
        // an open editor of the termbase is reloaded to show them, as after Add New Term
        Editor editor = FindContainedEditor(dialog.DestinationTermbase.DatabaseWrapper.SourceUrl);
        // Reloads only when the termbase file is open in an editor.
        if (editor != null) CommandRouter.TryInvoke(editor, this, new FileReloadCommand());
      }
      return true;
    }

    #endregion
  }
}
