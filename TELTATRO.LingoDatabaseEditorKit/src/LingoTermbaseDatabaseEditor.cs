using System;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoTermbaseKit;

namespace TELTATRO.LingoDatabaseEditorKit
{
	/// <summary>Editor of a termbase (.litdb): its entries in the termbase grid, and its overview.</summary>
	public class LingoTermbaseDatabaseEditor : LingoDatabaseEditor
	{
		Termbase mTermbase;

		public LingoTermbaseDatabaseEditor()
		{
			HideExtension = false;
			HelpSystemCSHID = "Termbase_Editor";
		}

		public override string TypeLabel { get { return "Termbase Editor"; } }

		/// <summary>The termbase of the file, opened by this editor (its connection closes with the editor).</summary>
		Termbase Termbase
		{
			get { return mTermbase ?? (mTermbase = new Termbase(CurrentUrl)); }
		}

		/// <summary>The file is a database: the document only names it.</summary>
		protected override void Open1(IUrl url)
		{
			Document = new XmlDocument();
			Document.InnerXml = String.Format("<Termbase href=\"{0}\"/>", System.Security.SecurityElement.Escape(url.ToString()));
		}

		protected override IDatabaseWrapper CreateDatabaseWrapper()
		{
			return Termbase.DatabaseWrapper;
		}

		protected override LingoDatabaseGridViewEditor CreateGridViewEditor()
		{
			return new LingoTermbaseDatabaseGridViewEditor { Termbase = Termbase };
		}

		protected override Dialog CreateBasicPage()
		{
			return new BasicTranslationMemoryDialogPage();
		}
	}
}
