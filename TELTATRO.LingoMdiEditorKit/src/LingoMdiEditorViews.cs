using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoEditorKit;
using TELTATRO.LingoMdiEditorApi;

namespace TELTATRO.LingoMdiEditorKit
{
  public partial class LingoMdiEditor
  {
    /// <summary>
    /// The Correction Editor (OpenAs "fixxml") or the report viewer, opened at url; null for
    /// other urls. The viewer takes html opened as html, and html the project does not
    /// translate (reports); the project's own html files are left to the topic editor.
    /// </summary>
    Editor CreateViewerEditor(IUrl url)
    {
      var text = LingoTextEditor.CreateEditor(url, mProject) as LingoTextEditor;
      if (text != null)
      {
        text.OwnerEditor = this;
        text.Open(url);
        return text;
      }
      if (mProject == null || (url.OpenAs != "html" && mProject.CanTranslate(url)))
        return null;
      var viewer = LingoReportViewer.CreateEditor(url, mProject) as LingoReportViewer;
      if (viewer != null)
      {
        viewer.OwnerEditor = this;
        viewer.Open(url);
      }
      return viewer;
    }

    bool OnViewsCommand(CommandContext cc)
    {
      if (cc.Command is ViewOpenIndexEditorCommand)
        return OnViewOpenKeywordEditorCommand(cc, mProject == null ? null : mProject.IndexMapUrl);
      if (cc.Command is ViewOpenConceptEditorCommand)
        return OnViewOpenKeywordEditorCommand(cc, mProject == null ? null : mProject.ConceptMapUrl);
      return false;
    }

    /// <summary>Opens the editor of the project's index or concept keywords, once the project has them.</summary>
    bool OnViewOpenKeywordEditorCommand(CommandContext cc, IUrl map)
    {
      if (cc.InUpdate)
      {
        cc.Enabled = map != null && map.DoesFileExist();
        return true;
      }
      OpenEditorForUrl(map);
      return true;
    }
  }
}
