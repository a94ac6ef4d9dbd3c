/*
 * A Delete command for a suggestion, shown with its own tooltip text.
 */
using TELTATRO.AppKit;

namespace TELTATRO.LingoEditorKit {
    [EditCommandGroup ()]
    public class EditDeleteSuggestionCommand : EditDeleteCommand {
        public override string ToolTipText { get { return "Delete this suggestion from Translation Memory"; } }
    }
} // end of namespace TELTATRO.LingoEditorKit
