/*
 * Opens a dictionary definition as a database editor: the editor's document is handed to a
 * dictionary database wrapper, its term pairs are shown in the dictionary grid, and the toolbar
 * gains the command that numbers the words for synchronizing.
 */
using TELTATRO.AppKit;
using TELTATRO.LingoTranslationDictionaryKit;

namespace TELTATRO.LingoDatabaseEditorKit
{
	/// <summary>Editor of a dictionary definition (.mcddb): its term pairs and its overview.</summary>
	public class LingoDictionaryDatabaseEditor : LingoDatabaseEditor
	{
		public LingoDictionaryDatabaseEditor()
		{
			HideExtension = true;
		}

		public override string TypeLabel { get { return "Dictionary Editor"; } }

		protected override IDatabaseWrapper CreateDatabaseWrapper()
		{
			return DictionaryDatabaseWrapper.Create(Document);
		}

		protected override LingoDatabaseGridViewEditor CreateGridViewEditor()
		{
			return new LingoDictionaryDatabaseGridViewEditor();
		}

		protected override void BuildStandardToolStripItems(System.Windows.Forms.ToolStrip strip)
		{
			base.BuildStandardToolStripItems(strip);
			// Added after the base items, so this command comes last on the strip.
			new PatchDatabaseCommand().AddTo(this, strip);
		}

		protected override Dialog CreateBasicPage()
		{
			return new LocalDictionaryDialogPage();
		}
	}
}
