namespace TELTATRO.LingoDatabaseEditorKit
{
    public abstract partial class LingoDatabaseEditor
    {
        /// <summary>The entries changed in the grid count as the editor's changes.</summary>
        public override bool HasChangesToSave()
        {
            return base.HasChangesToSave() || (DataEditor != null && DataEditor.Modified != 0);
        }

        /// <summary>Closing asks about the grid's changes, as the grid editors ask: Yes saves, No drops, Cancel keeps the editor.</summary>
        public override bool PerformClose()
        {
            return (DataEditor == null || DataEditor.PerformClose()) && base.PerformClose();
        }
    }
}
