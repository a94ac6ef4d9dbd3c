using System.Linq;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoEditorKit;
using TELTATRO.LingoProjectKit;
using TELTATRO.LingoTranslationDictionaryKit;

namespace TELTATRO.LingoMdiEditorKit
{
  /// <summary>
  /// The Dictionary and Termbase panes: the controller opens them and makes their views; and the
  /// dictionaries the Dictionary pane looks words up in.
  /// </summary>
  public partial class LingoMdiEditor
  {
    LingoEditorPaneViewController mPaneViewController;

    LingoEditorPaneViewController PaneViewController
    {
      get
      {
        if (mPaneViewController == null)
        {
          mPaneViewController = new LingoEditorPaneViewController(this);
          AddPaneLoader(mPaneViewController);
        }
        return mPaneViewController;
      }
    }

    bool OnPaneCommand(CommandContext cc)
    {
      if (cc.Command is ToolsSetupDictionariesCommand)
        return OnToolsSetupDictionariesCommand(cc);
      return PaneViewController.OnCommand(cc);
    }

    /// <summary>
    /// Tells which dictionaries the Dictionary pane uses for the project's languages and, when
    /// there is none, offers to make one in the user's dictionary folder and opens it.
    /// </summary>
    bool OnToolsSetupDictionariesCommand(CommandContext cc)
    {
      if (cc.InUpdate)
        return true;
      LingoProject project = GetCurrentProject() as LingoProject;
      string left = project != null ? project.SourceLanguage : Registry.Shared.GetString("DefaultLanguages/SourceLanguage", "en");
      string right = project != null ? project.Language : Registry.Shared.GetString("DefaultLanguages/TargetLanguage", "ja");
      IUrl folder = DictionaryManager.UserDatabaseFolder;
      var manager = new DictionaryManager(left, right);
      var found = manager.Databases.Select(d => d.SourceUrl.ToUIString()).ToList();
      foreach (DictionaryDatabaseWrapper d in manager.Databases)
        d.Dispose();
      if (found.Count > 0)
      {
        UA.ConfirmOK(string.Format("Words from {0} to {1} are looked up in:\n{2}\n\nTo add one, put its folder (<category>.{0}_{1}.mcddbf) in {3}.",
          left, right, string.Join("\n", found), folder.ToUIString()));
        return true;
      }
      UA.Format("There is no dictionary from {0} to {1}. Make one in {2}?", left, right, folder.ToUIString());
      if (!UA.ConfirmYesNo())
        return true;
      LingoDictionaryDatabaseWrapper.CreateDatabase(folder, left, right, null);
      string name = left + "_" + right;
      OpenEditorForUrl(folder.AddFolder(name + ".mcddbf").AddFile(name + ".mcddb"));
      return true;
    }
  }
}
