/*
 * Routes the Translate menu's commands. OnTranslationMemoryCommand sends pane commands to
 * OnTranslationMemoryPaneCommand and project upload or suggest commands to
 * OnProjectTranslationMemoryCommand, and handles choosing, installing, schema update, editing and
 * TMX import and export itself. In update mode (InUpdate) a handler only sets Enabled or Checked
 * and returns true to claim the command. Returning false leaves the command to other handlers.
 * Schema update, editing, import and export work on mTranslationMemory and are enabled only while
 * ChosenTranslationMemory() is not null. Panes are created lazily, and their loader is registered
 * once, guarded by mTranslationMemoryPanesLoaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.FileBrowserKit;
using TELTATRO.LingoControlsKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoProjectKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;

namespace TELTATRO.LingoMdiEditorKit
{
  /// <summary>
  /// The Translate menu of the main window's translation memory: chooses, installs, updates and edits it.
  /// </summary>
  public partial class LingoMdiEditor
  {
    /// <summary>
    /// Shared by import and export: TMX files are offered first, then all files.
    /// </summary>
    const string TmxFilter = "TMX files (*.tmx)|*.tmx|All files (*.*)|*.*";

    protected override string ProgramName
    {
      get { return "Lingo"; }
    }

    bool OnTranslationMemoryCommand(CommandContext cc)
    {
      Command c = cc.Command;
      if (c is ViewOpenSuggestionsPaneCommand || c is ViewOpenDatabaseSegmentEditPaneCommand)
        return OnTranslationMemoryPaneCommand(cc);
      // Upload Selected counts as a project command only when it comes from a File List; from
      // anywhere else it matches no branch below and returns false.
      if (c is ToolsUploadProjectStringsCommand || c is ToolsSuggestProjectStringsCommand || (c is ToolsUploadStringsCommand && FileListOf(cc) != null))
        return OnProjectTranslationMemoryCommand(cc);
      if (c is ToolsPickProviderCommand || c is ToolsInstallDatabaseCommand)
      {
        // Choose and Install are always enabled and act only outside update mode.
        if (!cc.InUpdate)
        {
          if (c is ToolsPickProviderCommand)
            ChooseTranslationMemory();
          else
            InstallTranslationMemory();
        }
        return true;
      }
      if (!(c is ToolsUpdateDatabaseCommand || c is EditDatabaseCommand || c is ToolsImportTMXCommand || c is ToolsExportTMXCommand))
        return false;
      if (cc.InUpdate)
      {
        cc.Enabled = ChosenTranslationMemory() != null;
        return true;
      }
      if (c is EditDatabaseCommand)
        OpenEditorForUrl(mTranslationMemory.ConnectionUrl);
      else if (c is ToolsUpdateDatabaseCommand)
        UpdateTranslationMemorySchema();
      else if (c is ToolsImportTMXCommand)
      {
        // A null path skips the import.
        string path = AskFile(new OpenFileDialog { CheckFileExists = true, Filter = TmxFilter }, "Import TMX");
        if (path != null)
          ReportTmx(mTranslationMemory.ImportTmx(new Url(path)), "Imported {0} translation units from {1}.", path);
      }
      else
      {
        // The default name is the database name plus .tmx, so a memory named Docs suggests
        // Docs.tmx.
        string path = AskFile(new SaveFileDialog { DefaultExt = "tmx", Filter = TmxFilter, FileName = mTranslationMemory.DatabaseName + ".tmx" }, "Export to TMX");
        if (path != null)
          ReportTmx(mTranslationMemory.ExportTmx(new Url(path)), "Exported {0} translation units to {1}.", path);
      }
      return true;
    }

    /// <summary>
    /// The project's translations go to the memory (Upload Entire Project, or Upload Selected
    /// on files of the File List), or the memory's translations to the project (Apply TM to
    /// Project), each in its progress dialog.
    /// </summary>
    bool OnProjectTranslationMemoryCommand(CommandContext cc)
    {
      LingoProject project = mProject;
      // Stays null except for Upload Selected, so the update check below asks for a selection only
      // for that command.
      List<IUrl> files = null;
      if (cc.Command is ToolsUploadStringsCommand)
      {
        FileBrowserListView list = FileListOf(cc).ListView;
        // Only leaf nodes of the selection are kept; without a list view the list is empty, which
        // disables the command.
        files = list == null ? new List<IUrl>() : list.SelectedFileBrowserNodes.Where(n => n.IsLeaf).Select(n => n.Url).ToList();
      }
      if (cc.InUpdate)
      {
        // For example, Upload Selected with only non-leaf nodes selected gives an empty list and a
        // disabled command.
        cc.Enabled = project != null && (files == null || files.Count > 0);
        return true;
      }
      // When no provider can be had, the command is marked aborted instead of going on.
      ITranslationMemoryController tm = AssureTranslationMemoryProvider();
      if (tm == null)
      {
        cc.Aborted = true;
        return true;
      }
      if (cc.Command is ToolsSuggestProjectStringsCommand)
      {
        // Apply TM to Project uses the project's own fuzzy acceptance threshold.
        using (var dialog = new SuggestProjectProgressDialog(project) { TranslationMemory = tm, Threshold = project.AcceptFuzzyThreshold })
        {
          dialog.ShowDialog(FindForm());
          if (dialog.Failed || dialog.UserAborted)
            cc.Aborted = true;
        }
        return true;
      }
      // Both upload commands share this dialog; the summary is shown only when the dialog neither
      // failed nor was stopped by the user.
      using (var dialog = new MultipleFileUploadProgressDialog(project, tm, files))
      {
        dialog.ShowDialog(FindForm());
        if (dialog.Failed || dialog.UserAborted)
          cc.Aborted = true;
        else
          UA.ConfirmOK(dialog.ResultSummary);
      }
      return true;
    }

    /// <summary>
    /// These names are the keys both for PaneDock.FindPane and for the view choice in
    /// TranslationMemoryPaneLoader.
    /// </summary>
    const string SuggestionsPaneName = "Suggestions";
    const string DatabaseSegmentEditPaneName = "DatabaseSegmentEdit";
    bool mTranslationMemoryPanesLoaded;

    /// <summary>Makes the views of the Suggestions and Segment Editor panes.</summary>
    class TranslationMemoryPaneLoader : IPaneLoader
    {
      public IPaneView NewPaneView(Pane pane)
      {
        // Names it does not know give null.
        if (pane.Name == SuggestionsPaneName)
          return new LingoDatabaseEditorKit.SuggestionsPaneView();
        if (pane.Name == DatabaseSegmentEditPaneName)
          return new LingoDatabaseEditorKit.DatabaseSegmentEditPaneView();
        return null;
      }
    }

    /// <summary>Opens the Suggestions pane, or the Segment Editor pane of the memory's editor, or brings it to the front.</summary>
    bool OnTranslationMemoryPaneCommand(CommandContext cc)
    {
      bool suggestions = cc.Command is ViewOpenSuggestionsPaneCommand;
      string name = suggestions ? SuggestionsPaneName : DatabaseSegmentEditPaneName;
      Pane pane = PaneDock.FindPane(name);
      if (cc.InUpdate)
      {
        // The menu item is checked while its pane exists.
        cc.Checked = pane != null;
        return true;
      }
      if (pane == null)
      {
        if (!mTranslationMemoryPanesLoaded)
        {
          AddPaneLoader(new TranslationMemoryPaneLoader());
          mTranslationMemoryPanesLoaded = true;
        }
        // Both panes dock at the bottom and take the command's image.
        pane = new Pane { Name = name, Title = suggestions ? "Suggestions" : "Segment Editor", Dock = DockStyle.Bottom };
        pane.Image = cc.Command.Image;
        PaneDock.InstallPane(pane);
        LoadPaneView(pane);
      }
      pane.BringPaneToFrontAndFocus();
      return true;
    }

    /// <summary>A database (memory, dictionary, termbase) in its editor, opened; null when it cannot be opened.</summary>
    Editor OpenDatabaseEditor(Editor editor, IUrl url)
    {
      // The editor gets this window as its owner before it opens anything. The same editor passed
      // in is always returned, whatever its type.
      editor.OwnerEditor = this;
      var grid = editor as GridViewEditorKit.GridViewEditor;
      if (grid != null)
      {
        // A grid is sized to this window's client area and initialized before it opens the URL; a
        // properties editor only opens it.
        grid.Size = ClientSize;
        grid.Init();
        grid.Open(url);
      }
      var properties = editor as PropertiesEditor;
      if (properties != null)
        properties.Open(url);
      return editor;
    }

    /// <summary>The File List a command comes from, else null.</summary>
    static FileBrowser FileListOf(CommandContext cc)
    {
      // A command from the list view gives the browser that owns it, a command from the browser
      // gives that browser, and anything else gives null.
      FileBrowserListView list = cc.FirstResponder as FileBrowserListView;
      return list != null ? list.FileBrowser : cc.FirstResponder as FileBrowser;
    }

    void ReportTmx(int count, string format, string path)
    {
      // A negative count means failure, and the memory's last exception message is shown instead.
      if (count < 0)
      {
        UA.ReportWarning(mTranslationMemory.LastException.Message);
        return;
      }
      // The count fills {0} and the path {1}; for example, 12 and a.tmx give "Imported 12
      // translation units from a.tmx."
      UA.ConfirmOK(string.Format(format, count, path));
    }

    void UpdateTranslationMemorySchema()
    {
      int version = mTranslationMemory.SchemaVersion;
      // Up to date needs both a schema version at least the wrapper's and no pending exception, so
      // an error still offers the update; for example, version 3 against 4 asks, and 4 against 4
      // with no exception only confirms.
      if (version >= LingoTranslationMemoryDatabaseWrapper.SchemaVersion && mTranslationMemory.LastException == null)
      {
        UA.ConfirmOK(string.Format("The translation memory {0} is up to date.", mTranslationMemory.DatabaseName));
        return;
      }
      // The question is formatted first and then asked; answering No leaves the memory untouched.
      UA.Format("Update the translation memory {0} to schema version {1}? Its entries are kept.", mTranslationMemory.DatabaseName, LingoTranslationMemoryDatabaseWrapper.SchemaVersion);
      if (!UA.ConfirmYesNo())
        return;
      if (mTranslationMemory.UpdateSchema())
        UA.ConfirmOK(string.Format("Updated the translation memory {0}.", mTranslationMemory.DatabaseName));
      else
        UA.ReportWarning(mTranslationMemory.LastExceptionString);
    }
  }
}
