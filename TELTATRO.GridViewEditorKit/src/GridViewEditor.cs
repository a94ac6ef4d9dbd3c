using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.GridViewEditorKit {
	/// <summary>A bar above the grid telling what the editor shows.</summary>
	public class InfoBar : Label {
		public InfoBar() {
			Dock = DockStyle.Top;
			AutoSize = false;
			Height = 22;
			BackColor = System.Drawing.SystemColors.Info;
			ForeColor = System.Drawing.SystemColors.InfoText;
			Padding = new Padding(4, 0, 0, 0);
			TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
		}

		public string InfoText {
			get { return Text; }
			set { Text = value; }
		}
	}

	/// <summary>Toggles the editor's info bar.</summary>
	[ViewCommandGroup]
	public class ViewToggleShowInfoBarCommand : Command {
		public override string MenuTitle { get { return "Show &Info Bar"; } }
		public override string ToolTipText { get { return "Show or hide the info bar"; } }
		public override bool HighlightCheckedState { get { return true; } }
	}

	/// <summary>
	/// An editor that shows the rows of a document in a grid. Every change of a row runs as an
	/// undoable operation; the editor counts its unsaved changes in Modified.
	/// </summary>
	public class GridViewEditor : Editor, IOperationOriginator, IModifiable {
		readonly Dictionary<string, CustomToolStrip> mToolStrips = new Dictionary<string, CustomToolStrip>();
		readonly List<KeyValuePair<Keys, Command>> mAccelerators = new List<KeyValuePair<Keys, Command>>();
		readonly List<BackgroundWorker> mWorkers = new List<BackgroundWorker>();
		readonly List<object> mRows = new List<object>();
		Panel mBody;
		InfoBar mInfoBar;
		bool mEnableInfoBar;
		int mModified;

		public GridViewEditor() {
		}

		public virtual void Init() {
			BuildDocks();
			BuildInfoBar();
			BuildToolStrips();
			BuildAcceleratorTable();
			GridView = CreateGridView();
			if (GridView != null) {
				GridView.Dock = DockStyle.Fill;
				EditorBody.Controls.Add(GridView);
				EditorBody.Controls.SetChildIndex(GridView, 0);
			}
			PostInitCapabilities();
			ReloadToolStrips();
		}

		public GridViewPaneView GridView { get; set; }

		/// <summary>One entry per row loaded, as the loader puts them.</summary>
		public List<object> Rows {
			get { return mRows; }
		}

		public XmlDocument Document { get; set; }

		/// <summary>The database a database editor shows, and the rows its last search returned.</summary>
		public IDatabaseWrapper DatabaseWrapper { get; set; }
		public XmlDocument DatabaseDocument { get; set; }
		public int SearchResultCount { get; set; }
		public int SearchResultFullCount { get; set; }

		/// <summary>The editor's settings: a key of the program's settings named by RegistryRoot.</summary>
		public Registry Registry {
			get { return new Registry(Registry.Shared, string.IsNullOrEmpty(RegistryRoot) ? GetType().Name : RegistryRoot); }
		}

		public new IUrl CurrentUrl {
			get { return base.CurrentUrl; }
			set { base.CurrentUrl = value; }
		}

		public int Modified {
			get { return mModified; }
			set {
				mModified = value;
				if (DisableUIUpdates == 0)
					UpdateUI();
			}
		}

		public int Loading { get; set; }
		public int DisableUIUpdates { get; set; }
		/// <summary>A headless editor doing work for another: it builds no tool strips and handles no UI events.</summary>
		public bool IsWorker { get; set; }
		public virtual bool UseRowNodes { get; set; }
		public virtual string RegistryRoot { get; set; }
		public virtual string TypeLabel { get; set; }
		public string HelpSystemCSHID { get; set; }
		public bool SkipLoadSettings { get; set; }
		public bool HideExtension { get; set; }

		/// <summary>What the editor can do with its file.</summary>
		public bool CanSave { get; set; } = true;
		public bool CanSaveAs { get; set; } = true;
		public bool CanSaveTo { get; set; } = true;
		public bool CanAutoReload { get; set; } = true;
		public bool Modal { get; set; }
		/// <summary>The images of the editor's window tab and of its file type.</summary>
		public System.Drawing.Image SmallImage { get; set; }
		public System.Drawing.Image SmallTypeImage { get; set; }
		/// <summary>The write time of the file when it was opened.</summary>
		public DateTime? OpenTime { get; set; }
		public bool TopLevel { get; set; }

		public virtual bool SupportsTranslationMemory { get { return false; } }
		public virtual bool SupportsTermbase { get { return false; } }
		public virtual bool SupportsHyphenation { get { return false; } }
		public virtual bool CanUsePanes { get { return false; } }
		public virtual bool CanUseMenuStrip { get { return false; } }
		public virtual bool CanUseNotifyIcon { get { return false; } }

		public Panel EditorBody {
			get {
				if (mBody == null)
					BuildDocks();
				return mBody;
			}
		}

		public InfoBar InfoBar {
			get {
				if (mInfoBar == null)
					BuildInfoBar();
				return mInfoBar;
			}
		}

		public bool EnableInfoBar {
			get { return mEnableInfoBar; }
			set {
				mEnableInfoBar = value;
				if (mInfoBar != null)
					mInfoBar.Visible = value;
			}
		}

		public Dictionary<string, CustomToolStrip> ToolStrips {
			get { return mToolStrips; }
		}

		public void BuildDocks() {
			if (mBody != null)
				return;
			mBody = new Panel { Dock = DockStyle.Fill };
			Controls.Add(mBody);
		}

		public void BuildInfoBar() {
			if (mInfoBar != null)
				return;
			mInfoBar = new InfoBar { Visible = mEnableInfoBar };
			Controls.Add(mInfoBar);
			InitInfoBar();
		}

		protected virtual void InitInfoBar() {
		}

		public void BuildStatusBar() {
		}

		public void BuildMenu() {
		}

		public void BuildNotifyIcon() {
		}

		public void BuildToolStrips() {
			if (IsWorker || mToolStrips.ContainsKey("Standard"))
				return;
			CustomToolStrip strip = new CustomToolStrip { Dock = DockStyle.Top };
			BuildStandardToolStripItems(strip);
			mToolStrips["Standard"] = strip;
			Controls.Add(strip);
		}

		protected virtual void BuildStandardToolStripItems(ToolStrip strip) {
		}

		protected virtual void BuildContextMenu(ToolStrip strip) {
		}

		protected virtual void BuildAcceleratorTable() {
		}

		protected virtual void PostInitCapabilities() {
		}

		/// <summary>The grid's column order, as saved when the editor closed (grids that save their settings).</summary>
		public void LoadSettings() {
			if (GridView == null || !GridView.AutoSaveSettings || !GridView.SaveColumnOrder)
				return;
			foreach (DataGridViewColumn column in GridView.Columns) {
				int i;
				if (int.TryParse(Registry.GetString("Columns/" + column.Name + "_Index", null), out i) && i >= 0 && i < GridView.ColumnCount)
					column.DisplayIndex = i;
			}
		}

		/// <summary>The grid's column widths, as saved when the editor closed.</summary>
		public void LoadSizeSettings() {
			if (GridView == null || !GridView.AutoSaveSettings)
				return;
			foreach (DataGridViewColumn column in GridView.Columns) {
				int w;
				if (int.TryParse(Registry.GetString("Columns/" + column.Name + "_Width", null), out w) && w > 0)
					column.Width = w;
			}
		}

		void SaveSettings() {
			if (GridView == null || !GridView.AutoSaveSettings || IsWorker)
				return;
			Registry registry = Registry;
			foreach (DataGridViewColumn column in GridView.Columns) {
				registry.Set("Columns/" + column.Name + "_Width", column.Width);
				if (GridView.SaveColumnOrder)
					registry.Set("Columns/" + column.Name + "_Index", column.DisplayIndex);
			}
		}

		public void LoadLingoAdminController() {
		}

		public void LoadTermbaseAdminController() {
		}

		public void LoadHyphenationController() {
		}

		/// <summary>Lays the tool strips out again above the body, in the order they were built.</summary>
		public void ReloadToolStrips() {
			foreach (CustomToolStrip strip in mToolStrips.Values) {
				if (strip.Parent != this)
					Controls.Add(strip);
				strip.BringToFront();
			}
			if (mBody != null)
				mBody.BringToFront();
		}

		/// <summary>Brings the tool strip items up to date with the commands' state.</summary>
		public void UpdateUI() {
			if (DisableUIUpdates > 0)
				return;
			foreach (CustomToolStrip strip in mToolStrips.Values)
				CommandRouter.UpdateItems(strip.Items);
		}

		public void AddAccelerator(Command command, Keys keys) {
			mAccelerators.Add(new KeyValuePair<Keys, Command>(keys, command));
		}

		/// <summary>The command bound to the keys here (accelerators, then the tool strips), or null.</summary>
		public new Command LookupAccelerator(Keys keyData) {
			foreach (var a in mAccelerators)
				if (a.Key == keyData)
					return a.Value;
			foreach (CustomToolStrip strip in mToolStrips.Values)
				foreach (ToolStripItem item in strip.Items) {
					CommandBinding b = item.Tag as CommandBinding;
					if (b != null && b.Command.ShortcutKeys == keyData && keyData != Keys.None)
						return b.Command;
				}
			return null;
		}

		protected virtual GridViewPaneView CreateGridView() {
			return new GridViewPaneView();
		}

		protected virtual void LoadColumns(GridViewPaneView view) {
		}

		/// <summary>Opens a document: reads it, lays out the columns, loads the rows.</summary>
		public void Open(IUrl url) {
			CurrentUrl = url;
			OpenTime = url == null ? null : url.TryGetLastWriteTime();
			++Loading;
			try {
				Open1(url);
				LoadColumns(GridView);
				LoadData();
				SortOnOpened();
			} finally {
				--Loading;
			}
			OperationManager.Clear();
			mModified = 0;
			OnOpened();
			UpdateUI();
		}

		/// <summary>Reads the XML document of a file.</summary>
		protected virtual void Open1(IUrl url) {
			if (url == null || !url.DoesFileExist())
				return;
			XmlDocument doc = new XmlDocument();
			doc.PreserveWhitespace = true;
			doc.Load(url.ToFileSystemPath());
			Document = doc;
		}

		/// <summary>Loads one row per element under RootDataElement (the document element by default); entries marked deleted are left out.</summary>
		protected virtual void LoadData() {
			XmlNode root = RootDataElement;
			if (root == null || GridView == null)
				return;
			foreach (XmlNode node in root.ChildNodes.Cast<XmlNode>().ToList())
				if (node is XmlElement && ((XmlElement)node).GetAttribute("Deleted") != "true")
					AddRow(node);
		}

		/// <summary>The element whose children are the rows.</summary>
		public virtual XmlNode RootDataElement {
			get { return Document == null ? null : Document.DocumentElement; }
		}

		/// <summary>Shows a node as a new row.</summary>
		public virtual void AddRow(XmlNode node) {
			LoadNode(node, SpawnNewRow());
		}

		/// <summary>Takes a row off the grid (its node stays or is marked deleted).</summary>
		public virtual void RemoveRow(int displayIndex) {
			GridView.Rows.RemoveAt(displayIndex);
		}

		/// <summary>Deleted entries are marked Deleted="true" for the save instead of being dropped from the document.</summary>
		public bool MarkDeleted { get; set; }
		public bool CanDelete { get; set; }

		/// <summary>Deletes the entries of rows, as one undoable step.</summary>
		public virtual void DeleteRows(IEnumerable<int> displayIndexes) {
			Operation op = StartOperation("Delete");
			op.AddChange(new DeleteRowsChange(this, displayIndexes.Select(i => (XmlElement)GetNodeAt(GridView.DisplayIndex2SrcIndex(i))).ToList()));
			op.Run();
		}

		/// <summary>
		/// Marks or removes the nodes of rows, then loads the rows again, as Undo does after putting the nodes back:
		/// each row then stands at its entry's place, where the steps recorded by row index find it.
		/// </summary>
		class DeleteRowsChange : Change {
			readonly GridViewEditor mEditor;
			readonly List<XmlElement> mNodes;
			readonly List<XmlNode> mParents, mNexts;

			public DeleteRowsChange(GridViewEditor editor, List<XmlElement> nodes) {
				mEditor = editor;
				mNodes = nodes;
				mParents = nodes.Select(n => n.ParentNode).ToList();
				mNexts = nodes.Select(n => n.NextSibling).ToList();
			}

			public override void Do() {
				foreach (XmlElement node in mNodes)
					if (mEditor.MarkDeleted)
						node.SetAttribute("Deleted", "true");
					else
						node.ParentNode.RemoveChild(node);
				Reload();
			}

			public override void Undo() {
				for (int i = mNodes.Count - 1; i >= 0; i--)
					if (mEditor.MarkDeleted)
						mNodes[i].RemoveAttribute("Deleted");
					else
						mParents[i].InsertBefore(mNodes[i], mNexts[i]);
				Reload();
			}

			void Reload() {
				++mEditor.Loading;
				try {
					mEditor.Rows.Clear();
					mEditor.GridView.Rows.Clear();
					mEditor.LoadData();
				} finally {
					--mEditor.Loading;
				}
			}
		}

		/// <summary>The XML of a new entry; null when the editor makes none.</summary>
		public virtual string CreateNewItemSource() {
			return null;
		}

		/// <summary>Adds an entry made from CreateNewItemSource under RootDataElement, as the last row.</summary>
		protected virtual bool OnEditNewCommand(CommandContext cc) {
			string source = CreateNewItemSource();
			XmlNode root = RootDataElement;
			if (cc.InUpdate) {
				cc.Enabled = source != null && root != null;
				return true;
			}
			XmlDocumentFragment fragment = root.OwnerDocument.CreateDocumentFragment();
			fragment.InnerXml = source;
			XmlNode node = root.AppendChild(fragment.FirstChild);
			++GridView.DisableOperations;
			try {
				AddRow(node);
			} finally {
				--GridView.DisableOperations;
			}
			Modified++;
			OnAfterNewAdded(cc);
			return true;
		}

		/// <summary>A new entry was added: its row is selected.</summary>
		public virtual void OnAfterNewAdded(CommandContext cc) {
			if (GridView == null || GridView.RowCount == 0)
				return;
			GridView.ClearSelection();
			DataGridViewRow row = GridView.Rows[GridView.RowCount - 1];
			row.Selected = true;
			if (GridView.CurrentCell == null || GridView.CurrentCell.RowIndex != row.Index)
				GridView.CurrentCell = row.Cells.Cast<DataGridViewCell>().FirstOrDefault(c => c.Visible);
		}

		/// <summary>A note the grid shows in place of rows ("(no results found)").</summary>
		public bool HasEmptyNote {
			get { return GridView != null && GridView.HasEmptyNote; }
		}

		public void SetEmptyNote(string note) {
			if (GridView != null)
				GridView.SetEmptyNote(note);
		}

		public void ResetEmptyNote() {
			if (GridView != null)
				GridView.ResetEmptyNote();
		}

		/// <summary>Gives the grid the focus.</summary>
		public virtual void SelectPrimary() {
			if (GridView != null)
				GridView.Select();
		}

		/// <summary>Gives the rows their look (colours by state); plain rows need none.</summary>
		protected virtual void LoadRowStyles() {
		}

		/// <summary>True when the editor opens files asked to be opened as that kind.</summary>
		public virtual bool Opens(string openAs) {
			return false;
		}

		/// <summary>The file's own properties; an editor that shows none leaves the command to others.</summary>
		protected virtual bool OnFilePropertiesCommand(CommandContext cc) {
			return false;
		}

		/// <summary>The node of a row: the loader's entry in Rows for an editor that uses row nodes, else the row's tag.</summary>
		public virtual object GetNodeAt(int index) {
			if (UseRowNodes)
				return index < 0 || index >= Rows.Count ? null : Rows[index];
			return GridView == null || index < 0 || index >= GridView.RowCount ? null : GridView.Rows[index].Tag;
		}

		protected virtual void LoadNode(XmlNode node, DataGridViewRow row) {
			row.Tag = node;
			foreach (DataGridViewColumn column in GridView.Columns)
				row.Cells[column.Index].Value = GetDisplayColumn(node, column.Name);
		}

		/// <summary>Adds a row to the grid and returns it.</summary>
		protected virtual DataGridViewRow SpawnNewRow() {
			int i = GridView.Rows.Add();
			return GridView.Rows[i];
		}

		protected virtual void SortOnOpened() {
		}

		/// <summary>An editor of a database shows the first search once it is open.</summary>
		protected virtual void OnOpened() {
			if (DatabaseWrapper != null)
				SearchAndLoad();
		}

		protected virtual void OnSaved() {
		}

		protected virtual void OnClosed(EventArgs e) {
		}

		public virtual string ComputeTitleFile() {
			return CurrentUrl == null ? string.Empty : CurrentUrl.Name;
		}

		public virtual string ComputeTitle() {
			return ComputeTitleFile();
		}

		public override string Title {
			get { return ComputeTitle(); }
		}

		/// <summary>Writes the document and clears the change count.</summary>
		public virtual bool Save() {
			if (CurrentUrl == null)
				return false;
			try {
				if (!SaveTo(CurrentUrl))
					return false;
			} catch (Exception e) {
				UA.ReportException(string.Format("Could not save {0}: {1}", CurrentUrl.Name, e.Message));
				return false;
			}
			Modified = 0;
			OnSaved();
			return true;
		}

		/// <summary>Writes what SaveToMemory gives (an editor may keep its data elsewhere than Document); nothing when it gives nothing.</summary>
		public virtual bool SaveTo(IUrl url) {
			using (MemoryStream ms = SaveToMemory(url))
				if (ms != null)
					File.WriteAllBytes(url.ToFileSystemPath(), ms.ToArray());
			return true;
		}

		public virtual MemoryStream SaveToMemory(IUrl url) {
			if (Document == null)
				return null;
			MemoryStream ms = new MemoryStream();
			Document.Save(ms);
			return ms;
		}

		public override bool PerformClose() {
			if (Modified == 0)
				return true;
			UA.Format("Save changes to {0}?", Title);
			switch (UA.ConfirmYesNoCancel()) {
				case DialogResult.Yes:
					return Save();
				case DialogResult.No:
					return true;
			}
			return false;
		}

		public override bool OnCommand(CommandContext cc) {
			if (cc.Command is FileSaveCommand) {
				// Whenever closing would ask: an undo after a save takes the count below zero.
				if (cc.InUpdate)
					cc.Enabled = Modified != 0;
				else if (!Save())
					cc.Failed = true;
				return true;
			}
			if (cc.Command is FileSaveToCommand) {
				if (cc.InUpdate)
					cc.Enabled = CanSaveTo && CurrentUrl != null;
				else
					using (SaveFileDialog dialog = new SaveFileDialog { FileName = CurrentUrl.Name, Title = "Save To" })
						if (dialog.ShowDialog(FindForm()) == DialogResult.OK && !SaveTo(new Url(dialog.FileName)))
							cc.Failed = true;
				return true;
			}
			if (cc.Command is EditUndoCommand) {
				if (cc.InUpdate)
					cc.Enabled = OperationManager.CanUndo;
				else
					OperationManager.Undo();
				return true;
			}
			if (cc.Command is EditRedoCommand) {
				if (cc.InUpdate)
					cc.Enabled = OperationManager.CanRedo;
				else
					OperationManager.Redo();
				return true;
			}
			if (cc.Command is FileReloadCommand)
				return OnFileReloadCommand(cc);
			if (cc.Command is FilePropertiesCommand)
				return OnFilePropertiesCommand(cc);
			if (cc.Command is ViewSearchFilterCommand)
				return OnViewSearchFilterCommand(cc);
			if (cc.Command is EditNewCommand)
				return OnEditNewCommand(cc);
			if (cc.Command is ViewToggleShowInfoBarCommand) {
				if (cc.InUpdate)
					cc.Checked = EnableInfoBar;
				else
					EnableInfoBar = !EnableInfoBar;
				return true;
			}
			return base.OnCommand(cc);
		}

		/// <summary>Reads the file again; the rows and the undo history start over.</summary>
		protected virtual bool OnFileReloadCommand(CommandContext cc) {
			if (cc.InUpdate) {
				cc.Enabled = CurrentUrl != null;
				return true;
			}
			if (GridView != null)
				GridView.Rows.Clear();
			Open(CurrentUrl);
			return true;
		}

		/// <summary>Sets a column of a row; returns what the cell shows.</summary>
		protected virtual object SetRowColumn(int index, string attribute, PropertyPath rootpath, object value) {
			GridView[attribute, index].Value = value;
			return value;
		}

		protected virtual object GetRowColumn(int index, string attribute, PropertyPath rootpath) {
			return GridView[attribute, index].Value;
		}

		internal object SetRowColumnFor(int index, string attribute, object value) {
			return SetRowColumn(index, attribute, RowPath(index, attribute), value);
		}

		internal object GetRowColumnFor(int index, string attribute) {
			return GetRowColumn(index, attribute, RowPath(index, attribute));
		}

		internal static PropertyPath RowPath(int index, string attribute) {
			return new PropertyPath('/', new object[] { "row", index, "attribute", attribute });
		}

		/// <summary>The value at "row/N/attribute/Name", or the default when there is none.</summary>
		public object TryGetProperty(PropertyPath path, object defaultValue) {
			object row, attribute;
			int index;
			if (path.Count >= 4 && Equals(path[0], "row") && path.TryGetAt(3, out attribute) && path.TryGetAt(1, out row)
				&& int.TryParse(Convert.ToString(row), out index) && GridView != null && index >= 0 && index < GridView.RowCount)
				return GetRowColumn(index, MapPropertyToColumn(attribute.ToString()), path) ?? defaultValue;
			return defaultValue;
		}

		public virtual string MapPropertyToColumn(string property) {
			return property;
		}

		public virtual void SetColumn(XmlNode root, string attribute, string value) {
			XmlElement e = root as XmlElement;
			if (e != null)
				e.SetAttribute(attribute, value);
		}

		public virtual object GetColumn(XmlNode root, string attribute) {
			XmlElement e = root as XmlElement;
			return e == null || !e.HasAttribute(attribute) ? null : e.GetAttribute(attribute);
		}

		public virtual object GetDisplayColumn(XmlNode root, string attribute) {
			return GetColumn(root, attribute);
		}

		/// <summary>Fills the document from the editor's database; an editor without one has nothing to search.</summary>
		protected virtual void Search() {
		}

		/// <summary>Searches the database again and loads the rows found; the undo history starts over.</summary>
		public virtual void SearchAndLoad() {
			++Loading;
			try {
				Search();
				Rows.Clear();
				if (GridView != null)
					GridView.Rows.Clear();
				LoadData();
			} finally {
				--Loading;
			}
			OperationManager.Clear();
			Modified = 0;
		}

		/// <summary>The search text, kept in the editor's settings as "Filter"; true when a new one was searched for.</summary>
		protected virtual bool OnViewSearchFilterCommand(CommandContext cc) {
			string filter = Registry.GetString("Filter", "*");
			if (cc.InUpdate) {
				cc.Enabled = DatabaseWrapper != null;
				cc.Value = filter;
				return true;
			}
			string text = cc.Argument as string;
			if (string.IsNullOrEmpty(text))
				text = "*";
			if (text == filter)
				return false;
			Registry.Set("Filter", text);
			SearchAndLoad();
			return true;
		}

		/// <summary>Finds in a file opened for searching; the grid's hits go to its FindResults and the context's Results.</summary>
		public override void FindInFile(Url url, FindAndReplaceContext context) {
			Open(url);
			if (GridView != null)
				GridView.FindAll(url, context);
		}

		/// <summary>Shows the place a url of a find result points at.</summary>
		protected override void SelectFromUrl(IUrl url) {
			FindSelection sel = url == null ? null : url.Tag as FindSelection;
			if (sel != null && GridView != null)
				GridView.HighlightFindSelection(GridView.CellFromSelection(sel), sel);
		}

		public virtual IFindAndReplaceable GetFindAndReplaceable() {
			return GridView;
		}

		public void StartBackgroundWorker(BackgroundWorker worker) {
			mWorkers.Add(worker);
			worker.RunWorkerCompleted += (s, e) => mWorkers.Remove(worker);
			worker.RunWorkerAsync();
		}

		public void AbortBackgroundWorkers() {
			foreach (BackgroundWorker w in mWorkers.ToList())
				if (w.WorkerSupportsCancellation)
					w.CancelAsync();
			mWorkers.Clear();
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				SaveSettings();
				AbortBackgroundWorkers();
				OnClosed(EventArgs.Empty);
			}
			base.Dispose(disposing);
		}
	}
}
