/*
 * Provides the shared editor for three kinds of database file and picks the concrete editor from a
 * URL's OpenAs value or extension. OnOpened creates and connects the wrapper that every later step
 * reads: the toolbar commands, the property pages and the title. LoadPropertyPages creates the
 * grid editor. From then on the grid editor handles saving and is told after each save.
 * LocalDictionaryDialogPage finds the wrapper through its caller's editor and runs a
 * synchronization with a dictionary file the user picks.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

using TELTATRO.CoreKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlEditorKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.GridViewEditorKit;
using TELTATRO.AppKit;
using TELTATRO.LingoTranslationDictionaryKit;
using TELTATRO.LingoEditorKit;

namespace TELTATRO.LingoDatabaseEditorKit
{
    //---------------------------------------------------------------------------------
    public abstract partial class LingoDatabaseEditor : PropertiesEditor
    {
        /// <summary>
        /// Set and connected in OnOpened and disposed with the editor. It stays null until the
        /// database has opened.
        /// </summary>
        public IDatabaseWrapper DatabaseWrapper { get; protected set; }

        /// <summary>
        /// Created in LoadPropertyPages, so it is null before the pages are loaded. SaveTo and
        /// OnSaved check for that and fall back to the base behaviour.
        /// </summary>
        protected LingoDatabaseGridViewEditor DataEditor { get; set; }

        /// <summary>
        /// The type label is added only when no menu strip is in use, and the info bar toggle only
        /// when it is enabled. The new-entry and search-filter commands are always added.
        /// </summary>
        protected override void BuildStandardToolStripItems(ToolStrip strip)
        {
            if (!CanUseMenuStrip && TypeLabel != null)
                Command.AddLabelTo(strip, TypeLabel);
            if (EnableInfoBar)
                new ViewToggleShowInfoBarCommand().AddTo(this, strip);
            new EditNewCommand().AddTo(this, strip);
            new ViewSearchFilterCommand().AddTo(this, strip);
        }

        /// <summary>
        /// Called once from OnOpened. It must not return null, because OnOpened uses the result at
        /// once.
        /// </summary>
        protected abstract IDatabaseWrapper CreateDatabaseWrapper();

        /// <summary>
        /// Called from LoadPropertyPages. The same instance backs the Entries page and handles
        /// saving.
        /// </summary>
        protected abstract LingoDatabaseGridViewEditor CreateGridViewEditor();

        protected abstract Dialog CreateBasicPage();

        /// <summary>
        /// For example, a URL with an empty OpenAs and a .litdb extension gets a termbase editor. A
        /// URL whose OpenAs is "lidb" gets a translation memory editor even if its extension is
        /// .mcddb, because the OpenAs checks come before any extension check on a non-empty OpenAs.
        /// </summary>
        public static Editor CreateEditor(IUrl url)
        {
            // An explicit OpenAs value wins. The extension is checked only when OpenAs is null or
            // empty, and an unmatched URL gives null.
            if (url.OpenAs == "mcddb")
                return new LingoDictionaryDatabaseEditor();
            if (string.IsNullOrEmpty(url.OpenAs) && url.HasExtensionIn("mcddb"))
                return new LingoDictionaryDatabaseEditor();
            if (url.OpenAs == "litdb")
                return new LingoTermbaseDatabaseEditor();
            if (string.IsNullOrEmpty(url.OpenAs) && url.HasExtensionIn("litdb"))
                return new LingoTermbaseDatabaseEditor();
            if (url.OpenAs == "lidb")
                return new LingoTranslationMemoryDatabaseEditor();
            if (string.IsNullOrEmpty(url.OpenAs) && url.HasExtensionIn("lidb"))
                return new LingoTranslationMemoryDatabaseEditor();
            return null;
        }

        protected override void OnOpened()
        {
            // The wrapper needs the exec context and the full-count setting before Connect. The
            // base OnOpened runs last so later steps see a connected database.
            DatabaseWrapper = CreateDatabaseWrapper();
            DatabaseWrapper.ExecContext = ExecContext;
            DatabaseWrapper.ComputeFullCount = true;
            DatabaseWrapper.Connect();
            // The tab image and the type image both come from the current URL's extension. This
            // needs CurrentUrl to be set before OnOpened runs.
            SmallImage = SmallTypeImage = ApplicationResources.Shared.ExternalImageManager.GetSmallImageForExtension(CurrentUrl);
            base.OnOpened();
        }

        protected override void OnSaved()
        {
            // The grid is notified only after the base class has finished its own save handling.
            base.OnSaved();
            if (DataEditor != null)
                DataEditor.OnParentSaved();
        }

        public override bool SaveTo(IUrl url)
        {
            if (DataEditor != null)
            {
                // When a grid editor exists it owns saving. With no pending changes nothing is
                // written and the save still reports success.
                if (this.HasChangesToSave())
                {
                    return DataEditor.SaveTo(url);
                }
                return true;
            }
            // Reached only when no grid editor was created, for example before the property pages
            // are loaded.
            return base.SaveTo(url);
        }

        protected override void LoadPropertyPages()
        {
            StartupPage = "Entries";
            // The grid editor has to exist before the search page is given it. "Entries" is added
            // first and is also the startup page.
            DataEditor = this.CreateGridViewEditor();

            // The search page shows the grid editor's entries, so it gets the editor created just
            // above.
            SearchDialogPage searchPage = new SearchDialogPage();
            searchPage.GridViewEditor = DataEditor;
            PropertiesDialog.AddPage(searchPage, "Entries");

            // Each subclass supplies its own overview page. BasicTranslationMemoryDialogPage and
            // LocalDictionaryDialogPage are pages of this kind.
            PropertiesDialog.AddPage(CreateBasicPage(), "Overview");

        }


        /// <summary>
        /// The three tool commands are matched by type before falling through. Returning true tells
        /// the router the command was handled here, so the base class never sees it.
        /// </summary>
        public override bool OnCommand(CommandContext cc)
        {
            if (cc.Command is ToolsFillDictionaryCommand)
                return OnToolsFillDictionaryCommand(cc);
            if (cc.Command is ToolsSetupDictionariesCommand)
                return OnToolsSetupDictionariesCommand(cc);
            if (cc.Command is PatchDatabaseCommand)
                return OnPatchDatabaseCommand(cc);
            return base.OnCommand(cc);
        }

        /// <summary>
        /// During a UI update the command is enabled only once OnOpened has set the wrapper. When
        /// it is run, nothing happens here, but it is still reported as handled.
        /// </summary>
        protected virtual bool OnToolsFillDictionaryCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = DatabaseWrapper != null;
                return true;
            }

            return true;
        }

        /// <summary>
        /// Enabled only when a wrapper and a document exist. When it is run, the wrapper is cast to
        /// LingoDictionaryDatabaseWrapper, so this command needs a dictionary database.
        /// </summary>
        protected virtual bool OnPatchDatabaseCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = DatabaseWrapper != null && Document != null;
                return true;
            }
            ((LingoDictionaryDatabaseWrapper)DatabaseWrapper).AssignSyncIds();
            return true;
        }

        public override void SetProperty(PropertyPath path, object value)
        {
            base.SetProperty(path, value);
        }

        /// <summary>
        /// Segment 0 must be "attribute" and segment 1 names the attribute. For example,
        /// "attribute/LeftLanguage" holding a language code returns GetFullName of that code, while
        /// "attribute/Type" comes back from the base class unchanged.
        /// </summary>
        public override object TryGetProperty(PropertyPath path, object defValue)
        {
            string attributeName = path.TryGetAt(0);
            string attribute = path.TryGetAt(1);

            if (attributeName == "attribute")
            {
                // These two attributes store language codes; they are turned into full names for
                // display. A missing value is passed through as null.
                if (attribute == "LeftLanguage" || attribute == "RightLanguage")
                {
                    string value = base.TryGetProperty(path, defValue) as string;
                    if (value != null)
                        return XmlLanguageManager.Shared.GetFullName(value);
                    return value;
                }
                return base.TryGetProperty(path, defValue);
            }
            
            return base.TryGetProperty(path, defValue);
        }

        #region Overrides

        public override string TypeLabel
        {
            get { return "Database Editor"; }
        }

        public override string RegistryRoot
        {
            get { return "LingoDatabaseEditor"; }
        }

        /// <summary>
        /// The wrapper is disposed only on an explicit dispose, and before the base class tears
        /// down the rest of the editor.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (DatabaseWrapper != null)
                    DatabaseWrapper.Dispose();
            }
            base.Dispose(disposing);
        }

        public override string ComputeTitle()
        {
            // Before a URL is set, the base title is used.
            if (CurrentUrl == null)
                return base.ComputeTitle();
            // For example, "glossary.litdb" with unsaved changes is titled "glossary*", and
            // "glossary" once saved.
            string title = CurrentUrl.NameWithoutExtension;
            // A trailing "*" marks unsaved changes. Only the file name without its extension is
            // shown.
            if (HasChangesToSave())
                title += "*";
            return title;
        }

        public override void Init()
        {
            base.Init();
        }

        /// <summary>
        /// These flags are set after the base call so they replace whatever defaults the base sets.
        /// Auto-reload is turned off too.
        /// </summary>
        protected override void PostInitCapabilities()
        {
            base.PostInitCapabilities();
            // Only in-place save is allowed, never saving to another location.
            CanSaveAs = false;
            CanSaveTo = false;
            CanSave = true;
            CanAutoReload = false;
        }


        #endregion
    }

    /// <summary>
    /// Overview page. Its sync_attribute_* fields are read-only boxes whose names bind them to the
    /// editor's attribute properties.
    /// </summary>
    public class LocalDictionaryDialogPage : Dialog
    {
        /// <summary>
        /// Looked up afresh from Caller on each read, so the page follows whichever editor opened
        /// it.
        /// </summary>
        public LingoDatabaseEditor Editor
        {
            get
            {
                // This gives null when the caller's editor is not a LingoDatabaseEditor, and
                // Database is then null as well.
                Editor editor = CommandRouter.FindEditor(Caller);
                return editor as LingoDatabaseEditor;
            }
        }

        /// <summary>
        /// Typed as object. Synchronize narrows it to DictionaryDatabaseWrapper and gives up when
        /// that fails.
        /// </summary>
        public object Database
        {
            get
            {
                LingoDatabaseEditor editor = this.Editor;
                return editor == null ? null : editor.DatabaseWrapper;
            }
        }

        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.TextBox sync_attribute_LeftLanguage;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button mBrowse;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox sync_attribute_Type;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox sync_attribute_LastSync;
        private System.Windows.Forms.TextBox sync_attribute_RightLanguage;
        private System.Windows.Forms.Label label3;

        public LocalDictionaryDialogPage()
            : base()
        {
            InitializeComponent();
        }

        protected override void OnSetPath(PropertyPath path, Object val)
        {
            base.OnSetPath(path, val);
        }

        protected override void OnAcceptInput(EventArgs e)
        {
            base.OnAcceptInput(e);
        }

        /// <summary>
        /// The picker lists .mcddb files first. A click on the button is reported as handled even
        /// when the user cancels, so the base handler never sees it.
        /// </summary>
        protected override bool OnControlClicked(Control c)
        {
            if (c == mBrowse)
            {
                using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Dictionaries (*.mcddb)|*.mcddb|All files (*.*)|*.*", Title = "Synchronize with Dictionary" })
                {
                    if (dialog.ShowDialog(TopLevelControl) == DialogResult.OK)
                        Synchronize(dialog.FileName);
                }
                return true;
            }
            return base.OnControlClicked(c);
        }

        /// <summary>
        /// Brings the new words and the changes of another dictionary into this one, in the
        /// progress dialog; OK when it went through without warnings.
        /// </summary>
        public DialogResult Synchronize(string remoteDatabase)
        {
            // This is null when no database editor is found or its wrapper is not a dictionary
            // wrapper. Cancel is then returned without showing anything.
            DictionaryDatabaseWrapper local = Database as DictionaryDatabaseWrapper;
            if (local == null)
                return DialogResult.Cancel;
            // The progress dialog gets the local wrapper, the remote file path and the local
            // wrapper's two languages. Its result is returned as-is, and the dialog is disposed
            // once it closes.
            using (SyncProgressDialog sync = new SyncProgressDialog())
            {
                sync.DatabaseWrapper = local;
                sync.RemoteDatabase = remoteDatabase;
                sync.LeftLanguage = local.LeftLanguage;
                sync.RightLanguage = local.RightLanguage;
                // The exec context is created on the progress dialog itself.
                sync.ExecContext = new ExecContext(sync);
                return sync.ShowDialog(TopLevelControl);
            }
        }

        protected override void OnDialogInit(EventArgs e)
        {
            base.OnDialogInit(e);
        }

        protected override void OnDialogVisible(EventArgs e)
        {
            base.OnDialogVisible(e);
        }

        public override void OnFileSystemChangedOutside(FileSystemEventArgs e)
        {
            base.OnFileSystemChangedOutside(e);
        }

        protected override void OnUpdateUI(Control c)
        {
            base.OnUpdateUI(c);
        }

        protected override void OnValidateInput(System.ComponentModel.CancelEventArgs e)
        {
            base.OnValidateInput(e);
        }

        /// <summary>
        /// 使用されているリソースに後処理を実行します。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only on an explicit dispose, then lets the base
            // class release the form.
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// デザイナ サポートに必要なメソッドです。この中のコードを変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.sync_attribute_LeftLanguage = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.mBrowse = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.sync_attribute_Type = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.sync_attribute_LastSync = new System.Windows.Forms.TextBox();
            this.sync_attribute_RightLanguage = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // sync_attribute_LeftLanguage
            // 
            this.sync_attribute_LeftLanguage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
							| System.Windows.Forms.AnchorStyles.Right)));
            this.sync_attribute_LeftLanguage.Location = new System.Drawing.Point(142, 20);
            this.sync_attribute_LeftLanguage.Name = "sync_attribute_LeftLanguage";
            this.sync_attribute_LeftLanguage.ReadOnly = true;
            this.sync_attribute_LeftLanguage.Size = new System.Drawing.Size(379, 20);
            this.sync_attribute_LeftLanguage.TabIndex = 23;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(21, 23);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(79, 13);
            this.label4.TabIndex = 24;
            this.label4.Text = "Left Language:";
            // 
            // mBrowse
            // 
            this.mBrowse.Location = new System.Drawing.Point(142, 150);
            this.mBrowse.Name = "mBrowse";
            this.mBrowse.Size = new System.Drawing.Size(163, 23);
            this.mBrowse.TabIndex = 28;
            this.mBrowse.Text = "Synchronize Now...";
            this.mBrowse.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(21, 75);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(34, 13);
            this.label1.TabIndex = 29;
            this.label1.Text = "Type:";
            // 
            // sync_attribute_Type
            // 
            this.sync_attribute_Type.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
							| System.Windows.Forms.AnchorStyles.Right)));
            this.sync_attribute_Type.Location = new System.Drawing.Point(142, 72);
            this.sync_attribute_Type.Name = "sync_attribute_Type";
            this.sync_attribute_Type.ReadOnly = true;
            this.sync_attribute_Type.Size = new System.Drawing.Size(379, 20);
            this.sync_attribute_Type.TabIndex = 30;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(21, 101);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(57, 13);
            this.label2.TabIndex = 31;
            this.label2.Text = "Last Sync:";
            // 
            // sync_attribute_LastSync
            // 
            this.sync_attribute_LastSync.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
							| System.Windows.Forms.AnchorStyles.Right)));
            this.sync_attribute_LastSync.Location = new System.Drawing.Point(142, 98);
            this.sync_attribute_LastSync.Name = "sync_attribute_LastSync";
            this.sync_attribute_LastSync.ReadOnly = true;
            this.sync_attribute_LastSync.Size = new System.Drawing.Size(379, 20);
            this.sync_attribute_LastSync.TabIndex = 32;
            // 
            // sync_attribute_RightLanguage
            // 
            this.sync_attribute_RightLanguage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
							| System.Windows.Forms.AnchorStyles.Right)));
            this.sync_attribute_RightLanguage.Location = new System.Drawing.Point(142, 46);
            this.sync_attribute_RightLanguage.Name = "sync_attribute_RightLanguage";
            this.sync_attribute_RightLanguage.ReadOnly = true;
            this.sync_attribute_RightLanguage.Size = new System.Drawing.Size(379, 20);
            this.sync_attribute_RightLanguage.TabIndex = 33;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(21, 49);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(86, 13);
            this.label3.TabIndex = 34;
            this.label3.Text = "Right Language:";
            // 
            // LocalDictionaryDialogPage
            // 
            this.ClientSize = new System.Drawing.Size(549, 392);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.sync_attribute_RightLanguage);
            this.Controls.Add(this.sync_attribute_LastSync);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.sync_attribute_Type);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.mBrowse);
            this.Controls.Add(this.sync_attribute_LeftLanguage);
            this.Controls.Add(this.label4);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(434, 176);
            this.Name = "LocalDictionaryDialogPage";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "Basic";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
