/*
 * Editor for the project's index keyword map, built on the shared index editor base. Open1 chooses
 * the URL to open, and OnOpened assigns the project's index map before the base opening logic
 * runs.
 */
using TELTATRO.LingoProjectKit;

namespace TELTATRO.LingoEditorKit {
public class LingoIndexEditor : LingoIndexBaseEditor {
    public override string RegistryRoot
    {
        [System.Diagnostics.DebuggerStepThrough]
        get { return "LingoIndexEditor"; }
    }
    public override string TypeLabel
    {
        [System.Diagnostics.DebuggerStepThrough]
        get { return "Index Keyword Editor"; }
    }

    public LingoIndexEditor (LingoProject proj) : base (proj) {
        SmallImage = new TELTATRO.LingoMdiEditorApi.ViewOpenIndexEditorCommand ().Image;
        SmallTypeImage = SmallImage;
    }

    protected override void Dispose (bool disposing) {
        base.Dispose (disposing);
    }

    public override string ComputeTitleFile () {
        return "Keywords";
    }

    public override void Init () {
        base.Init ();
    }

    protected override void InitInfoBar () {
        InfoBar.InfoText = "Note: Index keywords are embedded within XHTML files, such as Snippets and Topics.  When you close this editor, those files will be updated with the translations.";
    }

    protected override void OnOpened () {
        Map = Project.IndexMap;
        base.OnOpened ();
    }

    /// <summary>
    /// If no project is set, it is taken from the root editor. A URL with an index-map extension
    /// opens as given, and any other URL is replaced by the project's index map URL.
    /// </summary>
    protected override void Open1 (CoreKit.IUrl url) {
        if (Project == null) {
            Project = (LingoProject)RootEditor.GetCurrentProject ();
        }
        if (url.HasExtensionIn (LingoIndexStringMap.ExtensionList)) {
            CurrentUrl = url;
            return;
        }
        CurrentUrl = Project.IndexMapUrl;
    }
}
} // end of namespace TELTATRO.LingoEditorKit
