using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.FileBrowserKit;
using TELTATRO.LingoControlsKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoProjectKit;
using TELTATRO.XmlKit;

namespace TELTATRO.LingoMdiEditorKit
{
  /// <summary>
  /// Translation bundles, statistics, review copies and export of the current project, from the
  /// File menu, the Tools menu and the File List's context menu (which names the files).
  /// </summary>
  public partial class LingoMdiEditor
  {
    bool OnBundlesCommand(CommandContext cc)
    {
      if (cc.Command is FileCreateBundleCommand)
        return OnFileCreateBundleCommand(cc);
      if (cc.Command is FileSendForReviewCommand)
        return OnFileSendForReviewCommand(cc);
      if (cc.Command is FileExportProjectCommand)
        return OnFileExportProjectCommand(cc);
      if (cc.Command is FileMergeBundleCommand)
        return OnFileMergeBundleCommand(cc);
      if (cc.Command is ToolsComputeStatisticsCommand)
        return OnToolsComputeStatisticsCommand(cc);
      if (cc.Command is ProjectRunDiffCommand)
        return OnProjectRunDiffCommand(cc);
      if (cc.Command is ProjectUpdateTopicsCommand)
        return OnProjectUpdateTopicsCommand(cc);
      return false;
    }

    /// <summary>
    /// The project files a command from the File List is for (those selected, or below the chosen
    /// folder); null when it comes from a menu, meaning the whole project.
    /// </summary>
    IList<IUrl> CommandFiles(CommandContext cc)
    {
      FileBrowser browser = null;
      for (Control c = cc.FirstResponder as Control; c != null && browser == null; c = c.Parent)
        browser = c as FileBrowser;
      if (browser == null)
        return null;
      List<IUrl> chosen = browser.SelectedUrls.ToList();
      return mProject.Files.Where(f => chosen.Any(u => Names(u, f))).Select(f => f.Target ?? f.Source).ToList();
    }

    static bool Names(IUrl chosen, LingoProjectFile file)
    {
      foreach (IUrl u in new[] { file.Source, file.Target, file.Target == null ? null : file.Target.AddExtension(TELTATRO.XliffKit.XliffFile.Extension) })
      {
        if (u != null && (u.Equals(chosen) || u.ToFileSystemPath().StartsWith(chosen.ToFileSystemPath().TrimEnd('/', '\\') + Path.DirectorySeparatorChar)))
          return true;
      }
      return false;
    }

    /// <summary>Shows the statistics of the files, then writes them into a new bundle for the translators.</summary>
    bool OnFileCreateBundleCommand(CommandContext cc)
    {
      if (cc.InUpdate)
      {
        cc.Enabled = mProject != null;
        return true;
      }
      IList<IUrl> files = CommandFiles(cc);
      if (files != null && files.Count == 0)
      {
        UA.ReportWarning("The selection holds no files of the project.");
        return true;
      }
      var statistics = new GatherStatisticsController(mProject, AssureTranslationMemoryProvider()) { GatheredFiles = files };
      statistics.Process();
      using (var dialog = new NewBundleStatisticsDialog(mProject) { FilesForStatistics = files })
      {
        if (dialog.ShowDialog(FindForm()) != DialogResult.OK)
          return true;
      }
      var bundle = new NewBundleController(mProject, files);
      try
      {
        bundle.Process();
      }
      catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
      {
        UA.ReportWarning(string.Format("Unable to write the bundle.\n\n{0}", e.Message));
        return true;
      }
      UA.ConfirmOK(string.Format("The bundle {0} holds {1} files. Send it to the translators, then merge it back with Merge Completed Bundle.", bundle.Bundle.ToUIString(), bundle.Files.Count));
      return true;
    }

    bool OnFileSendForReviewCommand(CommandContext cc)
    {
      if (cc.InUpdate)
      {
        cc.Enabled = mProject != null;
        return true;
      }
      IList<IUrl> files = CommandFiles(cc);
      using (var wizard = new SaveFilesForReviewWizardDialog(mProject))
      {
        if (files != null)
          wizard.FilesPage.CheckOnly(files);
        wizard.ShowDialog(FindForm());
      }
      return true;
    }

    bool OnFileExportProjectCommand(CommandContext cc)
    {
      if (cc.InUpdate)
      {
        cc.Enabled = mProject != null && mProject.TargetProjectFiles.Any();
        return true;
      }
      using (var dialog = new ExportProjectDialog { Project = mProject })
        dialog.ShowDialog(FindForm());
      return true;
    }

    /// <summary>Merges a bundle the translators completed, chosen by the user, into the project.</summary>
    bool OnFileMergeBundleCommand(CommandContext cc)
    {
      if (cc.InUpdate)
      {
        cc.Enabled = mProject != null;
        return true;
      }
      var open = new OpenFileDialog { Filter = "Translation bundles (*.zip)|*.zip|All files (*.*)|*.*", Title = "Merge Completed Bundle" };
      if (mProject.ExportingFolder.DoesDirectoryExist())
        open.InitialDirectory = mProject.ExportingFolder.ToFileSystemPath();
      string bundle = ChooseFile(open);
      if (bundle == null)
        return true;
      using (var dialog = new BundleMergerProgressDialog(mProject, AssureTranslationMemoryProvider(), new Url(bundle)))
        dialog.ShowDialog(FindForm());
      return true;
    }

    /// <summary>Computes the statistics of the project, or of the files chosen in the File List, and opens the report.</summary>
    bool OnToolsComputeStatisticsCommand(CommandContext cc)
    {
      if (cc.InUpdate)
      {
        cc.Enabled = mProject != null;
        return true;
      }
      IList<IUrl> files = CommandFiles(cc);
      XmlDocument report;
      using (var dialog = files == null ? new GatherStatisticsProgressDialog(mProject, AssureTranslationMemoryProvider())
        : new GatherStatisticsProgressDialog(mProject, AssureTranslationMemoryProvider(), files))
      {
        dialog.ExecContext = new ExecContext(dialog);
        if (dialog.ShowDialog(FindForm()) != DialogResult.OK || dialog.Report == null)
          return true;
        report = dialog.Report;
      }
      IUrl url = new Url(Path.Combine(Path.GetTempPath(), string.Format("Statistics {0} {1:yyyyMMdd HHmmss}.html", mProject.Name, DateTime.Now)));
      XmlDocumentWrapper.SaveAsXhtml(report, url);
      OpenEditorForUrl(url);
      return true;
    }

    /// <summary>Updates the project from a newer version of its original, chosen by the user; the project is read again after.</summary>
    bool OnProjectRunDiffCommand(CommandContext cc)
    {
      if (cc.InUpdate)
      {
        cc.Enabled = mProject != null;
        return true;
      }
      string original = ChooseFile(new OpenFileDialog { Filter = "All files (*.*)|*.*", Title = "Update Project from a Newer Original" });
      if (original == null)
        return true;
      ProjectDiffProgressDialog dialog = new ProjectDiffProgressDialog(mProject, new Url(original), AssureTranslationMemoryProvider());
      using (dialog)
        dialog.ShowDialog(FindForm());
      mProject.Reload();
      ShowFileList();
      if (!dialog.Failed && !dialog.UserAborted)
        UA.ConfirmOK(string.Format("The project was updated: {0} changed and {1} new files.", dialog.DiffFiles, dialog.NewFiles));
      return true;
    }

    /// <summary>Writes the translated index keywords and concepts into the project's translated topics.</summary>
    bool OnProjectUpdateTopicsCommand(CommandContext cc)
    {
      if (cc.InUpdate)
      {
        cc.Enabled = mProject != null && mProject.SupportsKeywords;
        return true;
      }
      // Open topics are saved first and opened again after, so their editors do not write the old keywords back;
      // while the project closes they are closed first, asked to be saved as closing asks; Cancel (or a failed save)
      // aborts the command, and so the close that runs it.
      var open = ContainedEditors.OfType<LingoEditorKit.LingoPageLayoutEditor>().ToList();
      foreach (var editor in open)
        if (editor.Modified != 0 && !(WithinClosing > 0 ? CloseEditor(editor) : editor.Save()))
        {
          cc.Aborted = true;
          return true;
        }
      var update = new UpdateTopicsController(mProject);
      Cursor cursor = Cursor.Current;
      Cursor.Current = Cursors.WaitCursor;
      try
      {
        update.Process();
      }
      finally
      {
        Cursor.Current = cursor;
      }
      if (WithinClosing == 0)
      {
        Editor active = FindActiveContainedEditor();
        foreach (var editor in open)
        {
          IUrl url = editor.CurrentUrl;
          if (!CloseEditor(editor))
            continue;
          OpenEditorForUrl(url);
          if (active == editor)
            active = FindActiveContainedEditor();
        }
        ActivateEditor(active);
      }
      UA.ConfirmOK(string.Format("The keywords and concepts of {0} topics were updated.", update.UpdatedTopics));
      return true;
    }
  }
}
