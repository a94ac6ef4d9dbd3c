namespace TELTATRO.LingoEditorKit
{
	using System.Collections.Generic;
	using TELTATRO;

	using TELTATRO.AppKit;
	using TELTATRO.CoreKit;
	using TELTATRO.LingoDatabaseEditorKit;
	using TELTATRO.LingoProjectKit;
	using TELTATRO.LingoTermbaseKit;
	using TELTATRO.LingoTranslationDictionaryKit;
	using TELTATRO.LingoTranslationMemoryInterfaceKit;
    
	using TELTATRO.XmlKit;
	using TELTATRO.SqlKit;

    public class LingoDictionaryDatabaseEditor : LingoDatabaseEditor
    {
        public override string TypeLabel
        {
            get
            {
                return "Dictionary Editor";
            }
        }

        public override string RegistryRoot
        {
            get
            {
                return "LingoDictionaryDatabaseEditor";
            }
        }

        public LingoDictionaryDatabaseEditor()
        {
            HideExtension = false;
            HelpSystemCSHID = "CSHXXX";
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public override void Init()
        {
            base.Init();
        }

        /// <summary>
        /// Runs after the base sets capabilities, so these values override it: the dictionary saves
        /// in place only, never to a new location.
        /// </summary>
        protected override void PostInitCapabilities()
        {
            base.PostInitCapabilities();

            CanSaveAs = false;
            CanSaveTo = false;
            CanSave = true;
        }

        protected override IDatabaseWrapper CreateDatabaseWrapper()
        {
            return DictionaryDatabaseWrapper.Create(this.Document);
        }

        public override string ComputeTitle()
        {
            if (CurrentUrl == null)
            {
                return base.ComputeTitle();
            }
            // The title is the full language name derived from the file name, not the file name
            // itself.
            string title = XmlLanguageManager.Shared.GetFullName(CurrentUrl.GetFileName());
            // Only a read-only dictionary is marked as linked; the constructor keeps CanSave true,
            // so this shows only when a base class clears it.
            if (!CanSave)
            {
                title += " ";
                title += "(Linked)";
            }
            if (Modified != 0)
            {
                title += "*";
            }
            return title;
        }
    }
}
