namespace TELTATRO.LingoDatabaseEditorKit
{
    public abstract partial class LingoDatabaseEditor
    {
        /// <summary>The entries changed in the grid count as the editor's changes.</summary>
        public override bool HasChangesToSave()
        {
            return base.HasChangesToSave() || (DataEditor != null && DataEditor.Modified != 0);
        }
    }
}
