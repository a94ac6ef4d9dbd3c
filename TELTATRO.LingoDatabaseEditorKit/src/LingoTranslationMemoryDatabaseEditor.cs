/*
 * An editor that opens a translation memory as a database. Open1 stores only the URL, as the href
 * of a one-element XML document. CreateDatabaseWrapper connects through a
 * TranslationMemoryController built from TranslationMemory.ConnectionUrl, and the rows are shown
 * in a LingoTranslationMemoryDatabaseGridViewEditor. The toolbar adds commands for the segment
 * edit pane and for TMX import and export.
 */
using System;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoTranslationMemoryInterfaceKit;

namespace TELTATRO.LingoDatabaseEditorKit
{
	public class LingoTranslationMemoryDatabaseEditor : LingoDatabaseEditor
	{
		#region Construction and Destruction
		public LingoTranslationMemoryDatabaseEditor()
		{
			HideExtension = false;
			HelpSystemCSHID = "Translation_Memory_Editor";
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		#endregion

		#region Metodi ereditati da TELTATRO.LingoMdiEditorApi.LingoDatabaseEditor
		public override string TypeLabel { get { return "Translation Memory Editor"; } }

		public override string RegistryRoot { get { return "LingoTranslationMemoryDatabaseEditor"; } }

		public override void Init()
		{
			base.Init();
		}

		protected override void PostInitCapabilities()
		{
			base.PostInitCapabilities();
			// Only saving in place is offered; Save As and Save To are turned off.
			CanSaveAs = false;
			CanSaveTo = false;
			CanSave = true;
		}

		protected override LingoDatabaseGridViewEditor CreateGridViewEditor()
		{
			return new LingoTranslationMemoryDatabaseGridViewEditor();
		}

		protected override IDatabaseWrapper CreateDatabaseWrapper()
		{
			TranslationMemoryController controller = TranslationMemoryController.Create(TranslationMemory.ConnectionUrl);
			
			// A failed connection stops the open with an exception naming the URL, instead of
			// returning a null wrapper.
			if (controller == null)
				throw new ApplicationException(String.Format("Failed to connect to the Translation Memory {0}", this.TranslationMemory.ConnectionUrl));
			
			return controller.DatabaseWrapper;
		}

		protected override void Open1(IUrl url)
		{
			Document = new XmlDocument();
			// Escape keeps quotes, ampersands and angle brackets in the URL from breaking the
			// attribute; "a&b" is stored as "a&amp;b".
			Document.InnerXml = String.Format("<TranslationMemory href=\"{0}\"/>", System.Security.SecurityElement.Escape(url.ToString()));
		}

		protected override Dialog CreateBasicPage()
		{
			return new BasicTranslationMemoryDialogPage();
		}

		public override bool Opens(string openAs)
		{
			// "lidb" is accepted here; any other value is left to the base.
			if (openAs == "lidb")
				return true;
			
			return base.Opens(openAs);
		}

		protected override void BuildStandardToolStripItems(ToolStrip strip)
		{
			base.BuildStandardToolStripItems(strip);
			Command.AddSeparatorTo(strip);
			new ViewOpenDatabaseSegmentEditPaneCommand().AddTo(this, strip);
			new ToolsImportTMXCommand().AddTo(this, strip);
			new ToolsExportTMXCommand().AddTo(this, strip);
		}

		protected override void OnOpened()
		{
			base.OnOpened();
			SmallImage = SmallTypeImage = ApplicationResources.Shared.ExternalImageManager.GetSmallImageForExtension(CurrentUrl.ToExtension("lidb"));
		}
		
		protected override bool OnFilePropertiesCommand(CommandContext cc)
		{
			return base.OnFilePropertiesCommand(cc);
		}
		#endregion
	}
}
