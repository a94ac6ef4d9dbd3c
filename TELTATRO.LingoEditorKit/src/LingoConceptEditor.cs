/*
 * Editor for the project's concept keyword map, built on the shared index editor base. Open1
 * chooses the URL to open. OnOpened refreshes the project's alink cache and assigns the concept
 * map before the base opening logic runs. Its info text warns that the terms live in XHTML files.
 */
using TELTATRO.LingoProjectKit;

namespace TELTATRO.LingoEditorKit {
public class LingoConceptEditor : LingoIndexBaseEditor {
    public override string RegistryRoot
    {
        [System.Diagnostics.DebuggerStepThrough]
        get { return "LingoConceptEditor"; }
    }
    public override string TypeLabel
    {
        [System.Diagnostics.DebuggerStepThrough]
        get { return "Concept Keyword Editor"; }
    }

    public LingoConceptEditor (LingoProject proj) : base (proj) {
        SmallImage = new TELTATRO.LingoMdiEditorApi.ViewOpenConceptEditorCommand ().Image;
        SmallTypeImage = SmallImage;
    }

    protected override void Dispose (bool disposing) {
        base.Dispose (disposing);
    }

    public override void Init () {
        base.Init ();
    }

    protected override void InitInfoBar () {
        InfoBar.InfoText = "Note: Concept terms are embedded within XHTML files, such as Snippets and Topics.  When you close this editor, those files will be updated with the translations.";
    }

    /// <summary>
    /// If no project is set, it is taken from the root editor. A URL with a concept-map extension
    /// opens as given. Any other URL is replaced by the project's concept map URL.
    /// </summary>
    protected override void Open1 (TELTATRO.CoreKit.IUrl url) {
        if (Project == null) {
            Project = (LingoProject)RootEditor.GetCurrentProject ();
        }
        if (url.HasExtensionIn (LingoConceptStringMap.ExtensionList)) {
            CurrentUrl = url;
            return;
        }
        CurrentUrl = Project.ConceptMapUrl;
    }

    /// <summary>
    /// The alink cache is updated before Map is taken from the project, and both happen before the
    /// base handler runs.
    /// </summary>
    protected override void OnOpened () {
        Project.UpdateAlinkCache (this);
        Map = Project.ConceptMap;
        base.OnOpened ();
    }

    public override string ComputeTitleFile () {
        return "Concepts";
    } // end of ComputeTitleFile()
}
} // end of namespace TELTATRO.LingoEditorKit
