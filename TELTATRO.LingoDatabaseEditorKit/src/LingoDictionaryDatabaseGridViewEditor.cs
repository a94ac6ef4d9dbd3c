/*
 * A grid editor for a dictionary database of word pairs. LoadColumns adds Left, Right and an
 * editable Category column, then a filler column. New rows start from an empty Word element, and
 * the database wrapper is a DictionaryDatabaseWrapper built over Document. Before the base loads
 * the rows, LoadData retitles the Left and Right columns with the full names of the wrapper's two
 * languages.
 */
using System.Data;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.GridViewEditorKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoTranslationDictionaryKit;
using TELTATRO.XmlKit;

namespace TELTATRO.LingoDatabaseEditorKit
{
	public class LingoDictionaryDatabaseGridViewEditor : LingoDatabaseGridViewEditor
	{
		#region Construction and Destruction
		public LingoDictionaryDatabaseGridViewEditor()
		{
			HideExtension = true;
			// Pasting is off; deleting is allowed, with MarkDeleted set.
			CanPaste = false;
			CanDelete = true;
			MarkDeleted = true;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		#endregion

		#region Metodi ereditati da TELTATRO.LingoMdiEditorApi.LingoDatabaseGridViewEditor

		public override string TypeLabel { get { return "Dictionary View"; } }

		public override string RegistryRoot { get { return "LingoDictionaryDatabaseGridViewEditor"; } }

		public override bool IsChildNodeAttribute(XmlNode root, string attribute)
		{
			return base.IsChildNodeAttribute(root, attribute);
		}

		public override void Init()
		{
			base.Init();
		}

		protected override void PostInitCapabilities()
		{
			base.PostInitCapabilities();
		}

		protected override void LoadColumns(GridViewPaneView view)
		{
			base.LoadColumns(view);
			// The two sides of a pair; LoadData names them after the dictionary's languages.
			view.AddStandardTextColumn("Left", "Left", false);
			view.AddStandardTextColumn("Right", "Right", false);
			DataGridViewCellStyle editCellStyle = new DataGridViewCellStyle();
			DataGridViewTextBoxColumn editColumn = new DataGridViewTextBoxColumn();
			editColumn.DefaultCellStyle = editCellStyle;
			editColumn.HeaderText = "Category";
			editColumn.Name = "Category";
			editColumn.Resizable = DataGridViewTriState.True;
			editColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.NotSet;
			editColumn.ReadOnly = false;
			editColumn.Visible = true;
			view.Columns.Add(editColumn);
			// Added last, so it comes after Category.
			LoadFillerColumn(view);
		}

		/// <summary>A new pair, in the form the dictionary's search gives its rows.</summary>
		public override string CreateNewItemSource()
		{
			return "<Word><Left/><Right/></Word>";
		}

		protected override IDatabaseWrapper CreateDatabaseWrapper()
		{
			return DictionaryDatabaseWrapper.Create(Document);
		}

		protected override void LoadData(XmlNode root)
		{
			// Operations are disabled only while the headers change; the finally block restores
			// the counter even if a language lookup throws.
			GridView.DisableOperations++;
			try
			{
				// The cast depends on DatabaseWrapper having come from CreateDatabaseWrapper
				// above.
				GridView.Columns["Left"].HeaderText = XmlLanguageManager.Shared.GetFullName(((DictionaryDatabaseWrapper)DatabaseWrapper).LeftLanguage);
				GridView.Columns["Right"].HeaderText = XmlLanguageManager.Shared.GetFullName(((DictionaryDatabaseWrapper)DatabaseWrapper).RightLanguage);
			}
			finally
			{
				GridView.DisableOperations--;
			}

			// The root argument is ignored; rows always load from the database document's own root
			// element.
			base.LoadData(DatabaseDocument.DocumentElement);
		}
		#endregion
	}
}
