/*
 * Shows and edits translation memory entries in the grid, one row per tu under the body of the
 * database document. The editor's own document holds only an href to the memory file; the rows
 * come from the database wrapper that CreateDatabaseWrapper opens. Every read and write of the
 * four text and language columns goes through Variant, which picks the source and target tuv of a
 * tu. The other columns go to the base. New rows start from the TMX text built in
 * CreateNewItemSource.
 */
using System;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.GridViewEditorKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;
using TELTATRO.TextUtilitiesKit;
using TranslationUnit = TELTATRO.LingoTranslationMemoryInterfaceKit.TranslationUnit;

namespace TELTATRO.LingoDatabaseEditorKit
{
	/// <summary>
	/// The entries of a translation memory, one row per TMX tu of the last search: the source
	/// variant (the one in the tu's srclang) and the first other one, their languages and texts.
	/// </summary>
	public class LingoTranslationMemoryDatabaseGridViewEditor : LingoDatabaseGridViewEditor
	{
		public LingoTranslationMemoryDatabaseGridViewEditor()
		{
			CanDelete = true;
			MarkDeleted = true;
		}

		public override string TypeLabel { get { return "Translation Memory View"; } }

		public override string RegistryRoot { get { return "LingoTranslationMemoryDatabaseGridViewEditor"; } }

		/// <summary>The memory of the file the editor was opened on; an exception when it cannot be opened.</summary>
		protected override IDatabaseWrapper CreateDatabaseWrapper()
		{
			// Create returns null when the memory cannot be reached; the exception names the URL.
			TranslationMemoryController controller = TranslationMemoryController.Create(CurrentUrl);
			if (controller == null)
				throw new ApplicationException(String.Format("Failed to connect to the Translation Memory {0}", CurrentUrl));
			return controller.DatabaseWrapper;
		}

		public override XmlNode RootDataElement
		{
			// Null until the database document is loaded.
			get { return DatabaseDocument == null ? null : DatabaseDocument.DocumentElement["body"]; }
		}

		protected override void Open1(IUrl url)
		{
			Document = new XmlDocument();
			// Escaped, so a URL holding & or quotes stays valid in the attribute.
			Document.InnerXml = String.Format("<TranslationMemory href=\"{0}\"/>", System.Security.SecurityElement.Escape(url.ToString()));
		}

		protected override void LoadColumns(GridViewPaneView view)
		{
			// The four columns follow the base columns and come before the filler.
			base.LoadColumns(view);
			view.Columns.Add(new DataGridViewTextBoxColumn { Name = "SourceLanguage", HeaderText = "Source Language", Width = 90 });
			view.Columns.Add(new DataGridViewTextBoxColumn { Name = "Source", HeaderText = "Source", Width = 300 });
			view.Columns.Add(new DataGridViewTextBoxColumn { Name = "TargetLanguage", HeaderText = "Target Language", Width = 90 });
			view.Columns.Add(new DataGridViewTextBoxColumn { Name = "Translation", HeaderText = "Translation", Width = 300 });
			LoadFillerColumn(view);
		}

		/// <summary>The source variant and the other one; a unit with one variant gets an empty second.</summary>
		static TranslationUnitVariant Variant(XmlNode tu, bool source)
		{
			// The source is the first variant whose language matches srclang, ignoring case, or
			// variant 0 when none does. The target is the first other variant. For example,
			// srclang="en" with variants de, en and fr gives source en (index 1) and target de
			// (index 0). A unit with no variants gives a null source. For a target, a unit with
			// fewer than two variants gets a new, empty variant, on reads as well.
			TranslationUnit unit = new TranslationUnit(tu);
			string srclang = ((XmlElement)tu).GetAttribute("srclang");
			int sourceIndex = 0;
			for (int i = 0; i < unit.Count; i++)
				if (string.Equals(unit[i].Language, srclang, StringComparison.OrdinalIgnoreCase))
				{
					sourceIndex = i;
					break;
				}
			if (source)
				return unit.Count > 0 ? unit[sourceIndex] : null;
			for (int i = 0; i < unit.Count; i++)
				if (i != sourceIndex)
					return unit[i];
			TranslationUnitVariant added = new TranslationUnitVariant();
			unit.Add(added);
			return added;
		}

		static bool IsSource(string attribute)
		{
			// Source and SourceLanguage read the source variant; Translation and TargetLanguage
			// read the target.
			return attribute == "Source" || attribute == "SourceLanguage";
		}

		public override object GetColumn(XmlNode root, string attribute)
		{
			if (attribute != "Source" && attribute != "Translation" && attribute != "SourceLanguage" && attribute != "TargetLanguage")
				return base.GetColumn(root, attribute);
			TranslationUnitVariant v = Variant(root, IsSource(attribute));
			if (v == null)
				return null;
			// Both language columns end in Language; the text columns return the tokenized string.
			if (attribute.EndsWith("Language"))
				return v.Language;
			return v.TokenizedString;
		}

		/// <summary>Texts with tags show them tagged; plain texts as they read.</summary>
		public override object GetDisplayColumn(XmlNode root, string attribute)
		{
			// Language strings and null are not ITokenizedString, so they go through GetColumn a
			// second time and are returned as they are.
			ITokenizedString text = GetColumn(root, attribute) as ITokenizedString;
			if (text == null)
				return GetColumn(root, attribute);
			TokenizedString tagged = text as TokenizedString;
			// Only a TokenizedString with tags shows TaggedString; other implementations show
			// DisplayString.
			return tagged == null || tagged.Tags.Count == 0 ? text.DisplayString : text.TaggedString;
		}

		public override void SetColumn(XmlNode root, string attribute, string value)
		{
			if (attribute != "Source" && attribute != "Translation" && attribute != "SourceLanguage" && attribute != "TargetLanguage")
			{
				base.SetColumn(root, attribute, value);
				return;
			}
			TranslationUnitVariant v = Variant(root, IsSource(attribute));
			if (attribute.EndsWith("Language"))
			{
				// An xml:lang in the XML namespace; SetNamedItem replaces the variant's existing
				// one.
				XmlAttribute lang = root.OwnerDocument.CreateAttribute("xml", "lang", "http://www.w3.org/XML/1998/namespace");
				lang.Value = value;
				v.Root.Attributes.SetNamedItem(lang);
				// srclang follows, so that Variant finds this same variant as the source on the
				// next read.
				if (attribute == "SourceLanguage")
					((XmlElement)root).SetAttribute("srclang", value);
				return;
			}
			XmlElement seg = v.Root["seg"];
			// A variant added empty by Variant has no seg yet, so one is created.
			if (seg == null)
				seg = (XmlElement)v.Root.AppendChild(root.OwnerDocument.CreateElement("seg"));
			Tmx.SetSegment(seg, TokenizedString.Create(value));
		}

		/// <summary>A new entry in the default languages of the settings.</summary>
		public override string CreateNewItemSource()
		{
			// Languages come from the shared settings, defaulting to en and es.
			string source = Registry.Shared.GetString("DefaultLanguages/SourceLanguage", "en");
			string target = Registry.Shared.GetString("DefaultLanguages/TargetLanguage", "es");
			return String.Format("<tu srclang=\"{0}\"><tuv xml:lang=\"{0}\"><seg>New Source</seg></tuv><tuv xml:lang=\"{1}\"><seg>New Target</seg></tuv></tu>", source, target);
		}
	}
}
