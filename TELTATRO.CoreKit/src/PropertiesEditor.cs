using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.XmlKit;

namespace TELTATRO.CoreKit {
	/// <summary>
	/// An editor of a file's properties: a tool strip above a dialog of pages. Controls named
	/// "sync_prop_X" on the pages show the editor's property prop/X.
	/// </summary>
	public class PropertiesEditor : Editor {
		public const string SyncPrefix = "sync_prop_";
		public const string SyncAttributePrefix = "sync_attribute_";

		ToolStrip mToolStrip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
		PropertiesDialog mPropertiesDialog;

		public PropertiesEditor() {
			mPropertiesDialog = new PropertiesDialog(this);
			Controls.Add(mPropertiesDialog.Host);
			Controls.Add(mToolStrip);
		}

		public virtual string RegistryRoot {
			get { return GetType().Name; }
		}

		public virtual string TypeLabel {
			get { return "Properties Editor"; }
		}

		public bool HideExtension { get; set; }
		public string HelpSystemCSHID { get; set; }
		public string StartupPage { get; set; }
		public bool CanSave { get; set; }
		public bool CanSaveAs { get; set; }
		public bool CanSaveTo { get; set; }
		public bool CanAutoReload { get; set; }
		public bool EnableInfoBar { get; set; }

		public virtual bool CanUseMenuStrip {
			get { return false; }
		}

		/// <summary>The images of the editor's window tab and of its file type.</summary>
		public System.Drawing.Image SmallImage { get; set; }
		public System.Drawing.Image SmallTypeImage { get; set; }

		/// <summary>Set when a close was asked for but did not happen.</summary>
		public bool Aborted { get; set; }

		/// <summary>The number of changes not saved yet.</summary>
		public int Modified { get; protected set; }

		public XmlDocument Document { get; set; }

		public PropertiesDialog PropertiesDialog {
			get { return mPropertiesDialog; }
		}

		public ToolStrip ToolStrip {
			get { return mToolStrip; }
		}

		public override string Title {
			get { return ComputeTitle(); }
		}

		public virtual string ComputeTitle() {
			if (CurrentUrl == null)
				return TypeLabel;
			return HideExtension ? CurrentUrl.NameWithoutExtension : CurrentUrl.Name;
		}

		#region Opening

		/// <summary>Opens the editor on url: loads it, builds the tool strip and the pages, shows the startup page.</summary>
		public bool Open(IUrl url) {
			CurrentUrl = url;
			Init();
			Open1(url);
			PostInitCapabilities();
			BuildStandardToolStripItems(mToolStrip);
			LoadPropertyPages();
			mPropertiesDialog.ShowPage(StartupPage);
			OnOpened();
			mPropertiesDialog.LoadSyncControls();
			return true;
		}

		public virtual void Init() {
		}

		protected virtual void Open1(IUrl url) {
			Document = new XmlDocument();
			Document.Load(url);
		}

		protected virtual void PostInitCapabilities() {
			CanSave = CanSaveAs = CanSaveTo = true;
		}

		protected virtual void BuildStandardToolStripItems(ToolStrip strip) {
			new FileSaveCommand().AddTo(this, strip);
		}

		protected virtual void LoadPropertyPages() {
		}

		protected virtual void OnOpened() {
		}

		#endregion

		#region Saving and closing

		protected virtual void OnSaved() {
		}

		public virtual void OnFileRenamedOutside(RenamedEventArgs e) {
		}

		protected virtual void OnFormClosing(FormClosingEventArgs e) {
		}

		public override bool PerformClose() {
			var e = new FormClosingEventArgs(CloseReason.UserClosing, false);
			OnFormClosing(e);
			if (!e.Cancel)
				mPropertiesDialog.ClosePages();
			return !e.Cancel;
		}

		public override bool OnCommand(CommandContext cc) {
			if (cc.Command is FileSaveCommand) {
				if (cc.InUpdate) {
					cc.Enabled = CanSave && HasChangesToSave();
					return true;
				}
				if (!SaveTo(CurrentUrl)) {
					cc.Failed = true;
					return true;
				}
				Modified = 0;
				OnSaved();
				return true;
			}
			IResponder page = mPropertiesDialog.CurrentPage as IResponder;
			if (page != null && page.OnCommand(cc))
				return true;
			return base.OnCommand(cc);
		}

		/// <summary>Writes the document to the url; false when it was not written.</summary>
		public virtual bool SaveTo(IUrl url) {
			Document.Save(url);
			return true;
		}

		/// <summary>True when there are changes not saved yet.</summary>
		public virtual bool HasChangesToSave() {
			return Modified != 0;
		}

		/// <summary>True when the editor opens files asked to be opened as that kind.</summary>
		public virtual bool Opens(string openAs) {
			return false;
		}

		/// <summary>The file's own properties; an editor that shows none leaves the command to others.</summary>
		protected virtual bool OnFilePropertiesCommand(CommandContext cc) {
			return false;
		}

		#endregion

		#region Properties

		/// <summary>The value a property has when the document holds none.</summary>
		public virtual object GetDefaultValue(PropertyPath path, object defValue) {
			return defValue;
		}

		/// <summary>A property of the document: an attribute of its root named by the path's last part, else the default.</summary>
		public virtual object TryGetProperty(PropertyPath path, object defValue) {
			string name = path.TryGetAt(path.Count - 1);
			XmlElement root = Document == null ? null : Document.DocumentElement;
			if (root != null && name != null && root.HasAttribute(name))
				return root.GetAttribute(name);
			return GetDefaultValue(path, defValue);
		}

		public virtual void SetProperty(PropertyPath path, object value) {
			string name = path.TryGetAt(path.Count - 1);
			if (Document == null || Document.DocumentElement == null || name == null)
				return;
			Document.DocumentElement.SetAttribute(name, Convert.ToString(value));
			Modified++;
		}

		#endregion
	}

	/// <summary>The pages of a properties editor, one tab each.</summary>
	public class PropertiesDialog {
		readonly PropertiesEditor mEditor;
		readonly TabControl mTabs = new TabControl { Dock = DockStyle.Fill };

		public PropertiesDialog(PropertiesEditor editor) {
			mEditor = editor;
		}

		public Control Host {
			get { return mTabs; }
		}

		public void AddPage(Dialog page, string name) {
			AddPage(page, name, name);
		}

		public void AddPage(Dialog page, string name, string title) {
			page.Caller = mEditor;
			page.TopLevel = false;
			page.FormBorderStyle = FormBorderStyle.None;
			page.AutoSize = false;
			page.Dock = DockStyle.Fill;
			var tab = new TabPage(title) { Name = name };
			tab.Controls.Add(page);
			mTabs.TabPages.Add(tab);
			page.Visible = true;
			page.InitDialog();
		}

		/// <summary>Closes the pages, as their editor closes.</summary>
		public void ClosePages() {
			foreach (TabPage tab in mTabs.TabPages.Cast<TabPage>().ToList())
				foreach (Dialog page in tab.Controls.OfType<Dialog>().ToList()) {
					page.Close();
					page.Dispose();
				}
			mTabs.TabPages.Clear();
		}

		public Dialog FindPage(string name) {
			TabPage tab = mTabs.TabPages.Cast<TabPage>().FirstOrDefault(t => t.Name == name);
			return tab == null ? null : tab.Controls.OfType<Dialog>().FirstOrDefault();
		}

		/// <summary>The page shown.</summary>
		public Dialog CurrentPage {
			get { return mTabs.SelectedTab == null ? null : mTabs.SelectedTab.Controls.OfType<Dialog>().FirstOrDefault(); }
		}

		public void ShowPage(string name) {
			TabPage tab = mTabs.TabPages.Cast<TabPage>().FirstOrDefault(t => t.Name == name);
			if (tab != null)
				mTabs.SelectedTab = tab;
		}

		/// <summary>Fills the "sync_prop_X" (and "sync_attribute_X") controls of the pages from the editor's properties.</summary>
		public void LoadSyncControls() {
			foreach (TabPage tab in mTabs.TabPages)
				foreach (Dialog page in tab.Controls.OfType<Dialog>())
					LoadSyncControls(page, page);
		}

		void LoadSyncControls(Dialog page, Control parent) {
			foreach (Control c in parent.Controls) {
				if (c.Name != null && (c.Name.StartsWith(PropertiesEditor.SyncPrefix) || c.Name.StartsWith(PropertiesEditor.SyncAttributePrefix))) {
					string rest = c.Name.Substring("sync_".Length);
					int split = rest.IndexOf('_');
					PropertyPath path = new PropertyPath('/', rest.Substring(0, split) + "/" + rest.Substring(split + 1));
					object v = mEditor.TryGetProperty(path, null);
					if (v != null)
						page.SetPath(path, v);
				}
				LoadSyncControls(page, c);
			}
		}
	}
}
