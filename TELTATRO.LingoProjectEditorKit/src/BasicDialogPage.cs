/*
 * Shows a read-only summary of a project: the full names of its source and target languages and a
 * grid listing its log files. The constructor fills the language boxes and builds the grid once.
 * OnUpdateUI rebuilds the grid when the number of log files differs from the row count. Each row
 * keeps its Url in the cell tag, and the double-click handler passes it to a file-open command
 * routed through the caller editor. The Open Folder button sends the location box text to the
 * default handler.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;
using TELTATRO.LingoProjectKit;

namespace TELTATRO.LingoProjectEditorKit
{
    public class BasicDialogPage : Dialog
    {
        /// <summary>
        /// Set only by the constructor; when null, the language boxes show placeholders and the
        /// grid stays empty.
        /// </summary>
        private LingoProject mProject;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox mSourceLanguage;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox mTargetLanguage;
        private System.Windows.Forms.Label labelTargetLanguage;
        private System.Windows.Forms.Button mOpen;
        /// <summary>
        /// Its text is the path the Open Folder button turns into a Url.
        /// </summary>
        private System.Windows.Forms.TextBox sync_prop_location;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox sync_prop_name;
        private System.Windows.Forms.Label label5;
        /// <summary>
        /// Holds one row per project log file, rebuilt by InitializeDataGridView.
        /// </summary>
        private CustomDataGridView mLogs;
        private System.Windows.Forms.Label label2;

        public LingoProjectEditor Editor
        {
            // The as cast yields null when the editor found for Caller is not a
            // LingoProjectEditor.
            get { return CommandRouter.FindEditor(Caller) as LingoProjectEditor; }
        }
        //-------------------------------------------------------------------------------
        // Property Project
        //-------------------------------------------------------------------------------
        public LingoProject Project
        {
            get { return mProject; }
        }

        //-------------------------------------------------------------------------------
        // Constructors
        //-------------------------------------------------------------------------------
        public BasicDialogPage()
            : this(null)
        {
        }
        public BasicDialogPage(LingoProject project)
        {
            // mProject must be assigned before the next lines read it through Project.
            // InitializeComponent must run before any control is touched, since the controls are
            // null until then.
            mProject = project; InitializeComponent();
            // Without a project the fields show placeholder text, as with the parameterless
            // constructor.
            mSourceLanguage.Text = (project == null) ? "Source" : XmlLanguageManager.Shared.GetFullName(Project.SourceLanguage);
            mTargetLanguage.Text = (project == null) ? "Target" : XmlLanguageManager.Shared.GetFullName(Project.Language);
            // The handler is attached once here, not in InitializeDataGridView, which reruns from
            // OnUpdateUI and would otherwise attach it again.
            mLogs.CellDoubleClick += new DataGridViewCellEventHandler(mLogs_CellDoubleClick);
            InitializeDataGridView();
        }
        private void InitializeDataGridView()
        {
            // Define structure of DataGridView
            mLogs.Dock = DockStyle.None;
            mLogs.ShowEditingIcon = false;
            try
            {
                // Layout stays suspended while columns and rows are rebuilt; finally resumes it
                // even if loading throws.
                mLogs.SuspendLayout();
                // Set Columns
                LoadColumns();
                // Set Data
                LoadData();
            }
            finally
            {
                mLogs.ResumeLayout();
            }
        }
        private void LoadData()
        {
            // Clear first
            mLogs.Rows.Clear();
            // Rows are cleared before this check, so without a project the grid stays empty.
            if (Project == null) return;

           foreach (Url url in Project.LogFiles)
             {
                 DataGridViewRow row;
                 // Rows.Add() returns the index of the new empty row, which is used to fetch that
                 // row.
                 row = mLogs.Rows[mLogs.Rows.Add()];
                 DataGridViewCell cell;
                 // The cell is looked up by the "Log" column name, so LoadColumns must run before
                 // LoadData.
                 cell = row.Cells["Log"];
                 cell.Value = url.Name;
                 // The url is kept in the cell tag so a double click can open the file behind the
                 // row.
                 cell.Tag = url;

             }
        }
        private void LoadColumns()
        {
            // Columns are rebuilt from scratch so repeated calls do not add a second "Log" column.
            mLogs.Columns.Clear();
            DataGridViewTextBoxColumn column = mLogs.AddStandardTextColumn("Log", "Log Name");
            column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
        }

        #region event handlers

        protected override void OnAcceptInput(EventArgs e)
        {
            base.OnAcceptInput(e);
        }
        protected override bool OnControlClicked(Control c)
        {
            if (c == mOpen)
            {
                Url url = new Url(sync_prop_location.Text);
                // Marks the location as a folder so the default handler opens the project folder.
                url.KnownFolder = true;
                UA.TrySendFile("default", url);
                // Returning true marks the click as handled, so the base handler is not called for
                // this button.
                return true;
            }
            return base.OnControlClicked(c);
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
            // The log list is compared only by count; a change that keeps the same number of logs
            // does not refresh the grid.
            if (Project != null && Project.LogFiles.Count != mLogs.RowCount)
            {
                // Rebuilds both columns and rows. With no project nothing is rebuilt, and the grid
                // keeps whatever it last showed.
                InitializeDataGridView();
            }
            base.OnUpdateUI(c);
        }

        protected override void OnValidateInput(CancelEventArgs e)
        {
            base.OnValidateInput(e);
        }
        private void mLogs_CellDoubleClick(Object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks report index -1; those and out-of-range cells are ignored.
            if (e.ColumnIndex < 0 || e.RowIndex < 0 || e.ColumnIndex >= mLogs.ColumnCount || e.RowIndex >= mLogs.RowCount) return;
            DataGridViewCell cell = mLogs[e.ColumnIndex, e.RowIndex];
            // The tag set in LoadData holds the row's Url. This page is passed along with the
            // caller editor so the command is routed from here.
            CommandRouter.TryInvoke(FindCallerEditor(), this, new FileOpenThisFileCommand(cell.Tag as IUrl));
        }


        #endregion
        /// <summary>
        /// Override Dispose to release resources
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Owned components are released only on an explicit dispose. The finalizer path
            // (disposing false) goes straight to the base.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed layout. The grid is read-only and does not allow user-added rows, so
        /// its rows come only from LoadData. The form sizes itself to its content, down to a 400 by
        /// 400 minimum.
        /// </summary>
        private void InitializeComponent()
        {
            System.Drawing.StringFormat stringformat1 = new System.Drawing.StringFormat();
            this.mSourceLanguage = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.mTargetLanguage = new System.Windows.Forms.TextBox();
            this.labelTargetLanguage = new System.Windows.Forms.Label();
            this.mOpen = new System.Windows.Forms.Button();
            this.sync_prop_location = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.sync_prop_name = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.mLogs = new TELTATRO.AppKit.CustomDataGridView();
            this.label2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.mLogs)).BeginInit();
            this.SuspendLayout();
            // 
            // mSourceLanguage
            // 
            this.mSourceLanguage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mSourceLanguage.Location = new System.Drawing.Point(12, 153);
            this.mSourceLanguage.Name = "mSourceLanguage";
            this.mSourceLanguage.ReadOnly = true;
            this.mSourceLanguage.Size = new System.Drawing.Size(525, 20);
            this.mSourceLanguage.TabIndex = 29;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 137);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(95, 13);
            this.label1.TabIndex = 30;
            this.label1.Text = "Source Language:";
            // 
            // mTargetLanguage
            // 
            this.mTargetLanguage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mTargetLanguage.Location = new System.Drawing.Point(12, 228);
            this.mTargetLanguage.Name = "mTargetLanguage";
            this.mTargetLanguage.ReadOnly = true;
            this.mTargetLanguage.Size = new System.Drawing.Size(525, 20);
            this.mTargetLanguage.TabIndex = 31;
            // 
            // labelTargetLanguage
            // 
            this.labelTargetLanguage.AutoSize = true;
            this.labelTargetLanguage.Location = new System.Drawing.Point(12, 212);
            this.labelTargetLanguage.Name = "labelTargetLanguage";
            this.labelTargetLanguage.Size = new System.Drawing.Size(92, 13);
            this.labelTargetLanguage.TabIndex = 32;
            this.labelTargetLanguage.Text = "Target Language:";
            // 
            // mOpen
            // 
            this.mOpen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.mOpen.Location = new System.Drawing.Point(447, 105);
            this.mOpen.Name = "mOpen";
            this.mOpen.Size = new System.Drawing.Size(90, 21);
            this.mOpen.TabIndex = 34;
            this.mOpen.Text = "Open Folder";
            // 
            // sync_prop_location
            // 
            this.sync_prop_location.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sync_prop_location.Location = new System.Drawing.Point(12, 80);
            this.sync_prop_location.Name = "sync_prop_location";
            this.sync_prop_location.ReadOnly = true;
            this.sync_prop_location.Size = new System.Drawing.Size(525, 20);
            this.sync_prop_location.TabIndex = 33;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 9);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(38, 13);
            this.label3.TabIndex = 35;
            this.label3.Text = "Name:";
            // 
            // sync_prop_name
            // 
            this.sync_prop_name.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sync_prop_name.Location = new System.Drawing.Point(12, 24);
            this.sync_prop_name.Name = "sync_prop_name";
            this.sync_prop_name.ReadOnly = true;
            this.sync_prop_name.Size = new System.Drawing.Size(525, 20);
            this.sync_prop_name.TabIndex = 36;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 65);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(51, 13);
            this.label5.TabIndex = 37;
            this.label5.Text = "Location:";
            // 
            // mLogs
            // 
            this.mLogs.AllowUserToAddRows = false;
            this.mLogs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mLogs.AutoCommitCheckBoxes = false;
            this.mLogs.AutoPatchHeaderCellsWithNonBreakingSpaces = true;
            this.mLogs.AutoSaveSettings = true;
            this.mLogs.AutoSelectOnRightClick = true;
            this.mLogs.BackgroundColor = System.Drawing.Color.White;
            this.mLogs.BorderColor = System.Drawing.Color.DarkGray;
            this.mLogs.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.mLogs.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.mLogs.DisplayRowIndeces = false;
            this.mLogs.HandleClipboardCommands = true;
            this.mLogs.ListValueColumn = null;
            this.mLogs.Location = new System.Drawing.Point(15, 285);
            this.mLogs.Name = "mLogs";
            this.mLogs.ReadOnly = true;
            this.mLogs.RemoveRowsOnDelete = false;
            this.mLogs.RemoveSelectedRowsOnDelete = false;
            stringformat1.Alignment = System.Drawing.StringAlignment.Far;
            stringformat1.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
            stringformat1.LineAlignment = System.Drawing.StringAlignment.Center;
            stringformat1.Trimming = System.Drawing.StringTrimming.Character;
            this.mLogs.RowIndexFormat = stringformat1;
            this.mLogs.RowIndexFormatRightMargin = 5;
            this.mLogs.SaveColumnOrder = true;
            this.mLogs.Size = new System.Drawing.Size(522, 112);
            this.mLogs.SupportsFind = false;
            this.mLogs.SupportsReplace = false;
            this.mLogs.SyncXml = false;
            this.mLogs.SyncXmlChild = "Node";
            this.mLogs.SyncXmlFromChildValues = false;
            this.mLogs.SyncXmlRoot = "Root";
            this.mLogs.TabIndex = 38;
            this.mLogs.UpdateSelectedCheckBoxesInBulk = false;
            this.mLogs.WithinInit = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 269);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(33, 13);
            this.label2.TabIndex = 39;
            this.label2.Text = "Logs:";
            // 
            // BasicDialogPage
            // 
            this.AutoSize = true;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;            this.ClientSize = new System.Drawing.Size(549, 409);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.mLogs);
            this.Controls.Add(this.sync_prop_name);
            this.Controls.Add(this.sync_prop_location);
            this.Controls.Add(this.mOpen);
            this.Controls.Add(this.mTargetLanguage);
            this.Controls.Add(this.labelTargetLanguage);
            this.Controls.Add(this.mSourceLanguage);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label3);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(400, 400);
            this.Name = "BasicDialogPage";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.Text = "Basic";
            ((System.ComponentModel.ISupportInitialize)(this.mLogs)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
