using TELTATRO.AppKit;

namespace TELTATRO.LingoEditorKit
{
    public abstract partial class LingoDatabaseEditor
    {
        /// <summary>
        /// Left to the main window, which sets up the dictionaries for the project's languages.
        /// </summary>
        protected virtual bool OnToolsSetupDictionariesCommand(CommandContext cc)
        {
            return false;
        }
    }
}
