using System;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoControlsKit;

namespace TELTATRO.LingoMdiEditorKit
{
  /// <summary>
  /// File > New Project: the Start New Project wizard, then the project's creation, after which
  /// the new project is the current one.
  /// </summary>
  public partial class LingoMdiEditor
  {
    bool OnProjectCommand(CommandContext cc)
    {
      if (cc.Command is FileNewCommand)
        return OnFileNewCommand(cc);
      return false;
    }

    /// <summary>The argument, when there is one, is the Getting Started wizard's bag: the name and folder it proposes.</summary>
    bool OnFileNewCommand(CommandContext cc)
    {
      if (cc.InUpdate)
        return true;
      using (var wizard = new NewProjectWizardDialog())
      {
        var start = cc.Argument as PropertyBag;
        if (start != null)
          foreach (string key in new[] { "attribute_Name", "attribute_Folder" })
            if (!string.IsNullOrEmpty(start.GetString(key)))
              wizard.PropertyBag[key] = start.GetString(key);
        if (wizard.ShowDialog(FindForm()) != DialogResult.OK)
        {
          cc.Aborted = true;
          return true;
        }
        CreateProject(wizard.SourceLanguage, wizard.TargetLanguage, wizard.SourceFiles, wizard.Folder, wizard.Name,
          wizard.OfficeMLFile, wizard.UseTranslationMemory ? AssureTranslationMemoryProvider() : null);
      }
      return true;
    }

    /// <summary>Creates a project from source files and opens it as the current project; false when none was made.</summary>
    public bool CreateProject(string sourceLanguage, string targetLanguage, UrlList sourceFiles, string folder, string name,
      string officeMLFile, ITranslationMemoryController memory)
    {
      IUrl url;
      using (var generate = new GenerateDialog(sourceLanguage, targetLanguage, sourceFiles, folder, name, officeMLFile ?? string.Empty))
      {
        generate.TranslationMemory = memory;
        generate.ShowDialog(FindForm());
        if (generate.Project == null || generate.Failed || generate.UserAborted)
          return false;
        url = generate.NewProjectUrl;
      }
      OpenEditorForUrl(url);
      return mProject != null && mProject.SourceUrl.Equals(url);
    }
  }
}
