using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.GridViewEditorKit;

namespace TELTATRO.LingoDatabaseEditorKit
{
	/// <summary>
	/// The grid of a database editor's entries: each element under RootDataElement of the last
	/// search is a row. Edits, new and deleted entries change that document; saving uploads it.
	/// </summary>
	public abstract class LingoDatabaseGridViewEditor : GridViewEditor
	{
		public bool CanPaste { get; set; }

		/// <summary>The database editor that shows this grid on its page.</summary>
		public Editor ParentEditor { get; set; }

		protected abstract IDatabaseWrapper CreateDatabaseWrapper();

		/// <summary>The element whose children are the rows: the document element of the last search.</summary>
		public override XmlNode RootDataElement
		{
			get { return DatabaseDocument == null ? null : DatabaseDocument.DocumentElement; }
		}

		/// <summary>True when the column is kept in a child element of the row's node rather than in an attribute.</summary>
		public virtual bool IsChildNodeAttribute(XmlNode root, string attribute)
		{
			return root != null && root[attribute] != null;
		}

		/// <summary>A column is the text of the row's child element of that name when it has one, else its attribute.</summary>
		public override object GetColumn(XmlNode root, string attribute)
		{
			if (IsChildNodeAttribute(root, attribute))
				return root[attribute].InnerText;
			return base.GetColumn(root, attribute);
		}

		public override void SetColumn(XmlNode root, string attribute, string value)
		{
			if (IsChildNodeAttribute(root, attribute))
				root[attribute].InnerText = value ?? string.Empty;
			else
				base.SetColumn(root, attribute, value);
		}

		public override void Init()
		{
			base.Init();
			GridView.Editor = this;
			GridView.AllowUserToAddRows = false;
			GridView.CellEndEdit += GridView_CellEndEdit;
		}

		protected override void OnOpened()
		{
			DatabaseWrapper = CreateDatabaseWrapper();
			DatabaseWrapper.ExecContext = ExecContext;
			DatabaseWrapper.ComputeFullCount = true;
			DatabaseWrapper.Connect();
			base.OnOpened();
		}

		protected override void Search()
		{
			DatabaseDocument = DatabaseWrapper == null ? null : DatabaseWrapper.Search(Registry.GetString("Filter", "*"));
			SearchResultCount = DatabaseWrapper == null ? 0 : DatabaseWrapper.LastFullCount;
		}

		protected override void LoadData()
		{
			if (RootDataElement != null)
				LoadData(RootDataElement);
		}

		protected virtual void LoadData(XmlNode root)
		{
			GridView.DisableOperations++;
			try
			{
				foreach (XmlElement node in root.ChildNodes.OfType<XmlElement>().ToList())
					if (node.GetAttribute("Deleted") != "true")
						AddRow(node);
			}
			finally
			{
				GridView.DisableOperations--;
			}
		}

		/// <summary>Rows holds the entry of each row, in the order loaded, whatever the sort.</summary>
		public override bool UseRowNodes
		{
			get { return true; }
		}

		public override void AddRow(XmlNode node)
		{
			Rows.Add(node);
			base.AddRow(node);
		}

		/// <summary>A blank last column that takes the spare width.</summary>
		public void LoadFillerColumn(GridViewPaneView view)
		{
			view.Columns.Add(new DataGridViewTextBoxColumn { Name = "Filler", HeaderText = "", ReadOnly = true, AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });
		}

		protected override object SetRowColumn(int index, string attribute, PropertyPath rootpath, object value)
		{
			XmlNode node = GetNodeAt(index) as XmlNode;
			if (node != null)
				SetColumn(node, attribute, Convert.ToString(value));
			index = GridView.SourceIndex2DisplayIndex(index);
			GridView[attribute, index].Value = node == null ? value : GetDisplayColumn(node, attribute);
			return GridView[attribute, index].Value;
		}

		protected override object GetRowColumn(int index, string attribute, PropertyPath rootpath)
		{
			XmlNode node = GetNodeAt(index) as XmlNode;
			return node == null ? base.GetRowColumn(index, attribute, rootpath) : GetColumn(node, attribute);
		}

		/// <summary>A value typed into a cell is set as an undoable change of its entry.</summary>
		void GridView_CellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			if (Loading > 0 || e.RowIndex < 0)
				return;
			string column = GridView.Columns[e.ColumnIndex].Name;
			object value = GridView[e.ColumnIndex, e.RowIndex].Value;
			int row = GridView.DisplayIndex2SrcIndex(e.RowIndex);
			XmlNode node = GetNodeAt(row) as XmlNode;
			if (node != null && Equals(Convert.ToString(GetDisplayColumn(node, column)), Convert.ToString(value)))
				return;
			GridView.RunSetOperation(row, column, value);
		}

		public override bool OnCommand(CommandContext cc)
		{
			if (cc.Command is EditDeleteCommand)
				return OnEditDeleteCommand(cc);
			if (cc.Command is TELTATRO.FileBrowserKit.EditPropertiesCommand)
				return OnEditPropertiesCommand(cc);
			if (cc.Command is FileCloseCommand)
				return OnFileCloseCommand(cc);
			return base.OnCommand(cc);
		}

		protected virtual bool OnEditDeleteCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = CanDelete && GridView.SelectedRows.Count > 0;
				return true;
			}
			GridView.Delete();
			return true;
		}

		protected virtual bool OnEditPropertiesCommand(CommandContext cc)
		{
			return false;
		}

		protected virtual bool OnFileCloseCommand(CommandContext cc)
		{
			return false;
		}

		/// <summary>The database is searched again, as after others wrote to it; the file is not read again.</summary>
		protected override bool OnFileReloadCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = DatabaseWrapper != null;
				return true;
			}
			SearchAndLoad();
			return true;
		}

		/// <summary>Uploads the changed document to the database, then searches again.</summary>
		public override bool SaveTo(IUrl url)
		{
			if (DatabaseWrapper == null || DatabaseDocument == null)
				return false;
			DatabaseWrapper.Upload(DatabaseDocument);
			return true;
		}

		/// <summary>The database editor saved through this grid: the rows are read back from the database.</summary>
		public void OnParentSaved()
		{
			SearchAndLoad();
			OperationManager.Clear();
		}

		/// <summary>The grid saved by itself (its page in Properties) reads its rows back as well.</summary>
		protected override void OnSaved()
		{
			base.OnSaved();
			OnParentSaved();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && DatabaseWrapper != null)
				DatabaseWrapper.Dispose();
			base.Dispose(disposing);
		}
	}
}
