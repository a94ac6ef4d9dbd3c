using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.AppKit;

namespace TELTATRO.LingoEditorKit
{
    public partial class LingoDatabaseEditorPaneView : BaseLingoEditorPaneView
    {
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
			System.Drawing.StringFormat stringFormat1 = new System.Drawing.StringFormat();
			System.Drawing.StringFormat stringFormat2 = new System.Drawing.StringFormat();
			System.Drawing.StringFormat stringFormat3 = new System.Drawing.StringFormat();
			this.mSplitter = new TELTATRO.AppKit.CustomSplitContainer();
			this.mSourceEditingPanel = new System.Windows.Forms.Panel();
			this.mSourceSegmentTable = new TELTATRO.LingoEditorKit.LingoDatabaseGridViewPaneView();
			this.mDownButton = new System.Windows.Forms.Button();
			this.mUpButton = new System.Windows.Forms.Button();
			this.mTargetEditingPanel = new System.Windows.Forms.Panel();
			this.mTargetSegmentTable = new TELTATRO.LingoEditorKit.LingoDatabaseGridViewPaneView();
			this.mSourceLanguagePicker = new TELTATRO.ControlsKit.LanguageComboBox();
			this.mTargetLanguagePicker = new TELTATRO.ControlsKit.LanguageComboBox();
			this.mSplitter.Panel1.SuspendLayout();
			this.mSplitter.Panel2.SuspendLayout();
			this.mSplitter.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.mSourceSegmentTable)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.mTargetSegmentTable)).BeginInit();
			this.SuspendLayout();
			// 
			// mSplitter
			// 
			this.mSplitter.AutoChangeLayout = false;
			this.mSplitter.Location = new System.Drawing.Point(3, 3);
			this.mSplitter.Name = "mInnerSplitter";
			// 
			// mSplitter.Panel1
			// 
			this.mSplitter.Panel1.Controls.Add(this.mSourceEditingPanel);
			this.mSplitter.Panel1.Controls.Add(this.mSourceSegmentTable);
			// 
			// mSplitter.Panel2
			// 
			this.mSplitter.Panel2.Controls.Add(this.mDownButton);
			this.mSplitter.Panel2.Controls.Add(this.mUpButton);
			this.mSplitter.Panel2.Controls.Add(this.mTargetEditingPanel);
			this.mSplitter.Panel2.Controls.Add(this.mTargetSegmentTable);
			this.mSplitter.RegistryName = null;
			this.mSplitter.Size = new System.Drawing.Size(764, 363);
			this.mSplitter.SplitterDistance = 377;
			this.mSplitter.TabIndex = 3;
			// 
			// mSourceEditingPanel
			// 
			this.mSourceEditingPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mSourceEditingPanel.Location = new System.Drawing.Point(3, 236);
			this.mSourceEditingPanel.Name = "mSourceEditingPanel";
			this.mSourceEditingPanel.Size = new System.Drawing.Size(371, 121);
			this.mSourceEditingPanel.TabIndex = 1;
			// 
			// mSourceSegmentTable
			// 
			this.mSourceSegmentTable.AllowUserToAddRows = false;
			this.mSourceSegmentTable.AllowUserToDeleteRows = false;
			this.mSourceSegmentTable.AllowUserToOrderColumns = true;
			this.mSourceSegmentTable.AllowUserToResizeColumns = false;
			this.mSourceSegmentTable.AllowUserToResizeRows = false;
			this.mSourceSegmentTable.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mSourceSegmentTable.AutoCommitCheckBoxes = false;
			this.mSourceSegmentTable.AutoPatchHeaderCellsWithNonBreakingSpaces = true;
			this.mSourceSegmentTable.AutoSaveSettings = true;
			this.mSourceSegmentTable.AutoSelectOnRightClick = true;
			this.mSourceSegmentTable.AutoSize = false;
			this.mSourceSegmentTable.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.None;
			this.mSourceSegmentTable.BackgroundColor = System.Drawing.SystemColors.Window;
			this.mSourceSegmentTable.BorderColor = System.Drawing.Color.DarkGray;
			this.mSourceSegmentTable.BorderStyle = System.Windows.Forms.BorderStyle.None;
			dataGridViewCellStyle1.BackColor = System.Drawing.Color.Silver;
			dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			dataGridViewCellStyle1.ForeColor = System.Drawing.Color.Black;
			this.mSourceSegmentTable.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
			this.mSourceSegmentTable.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.mSourceSegmentTable.CutNodeAltImage = null;
			this.mSourceSegmentTable.CutNodeImage = null;
			this.mSourceSegmentTable.CutSelection = null;
			dataGridViewCellStyle2.Font = new System.Drawing.Font("Arial Unicode MS", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.mSourceSegmentTable.DefaultCellStyle = dataGridViewCellStyle2;
			this.mSourceSegmentTable.DisableOperations = 0;
			this.mSourceSegmentTable.DisplayRowIndeces = false;
			this.mSourceSegmentTable.DoubleClickedColumn = null;
			this.mSourceSegmentTable.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
			this.mSourceSegmentTable.GridColor = System.Drawing.Color.DarkGray;
			this.mSourceSegmentTable.HandleClipboardCommands = true;
			this.mSourceSegmentTable.InSetSelection = 0;
			this.mSourceSegmentTable.ListValueColumn = null;
			this.mSourceSegmentTable.Location = new System.Drawing.Point(3, 3);
			this.mSourceSegmentTable.Name = "mSourceSegmentTable";
			this.mSourceSegmentTable.Pane = null;
			this.mSourceSegmentTable.ReadOnly = true;
			this.mSourceSegmentTable.RemoveRowsOnDelete = false;
			this.mSourceSegmentTable.RemoveSelectedRowsOnDelete = false;
			this.mSourceSegmentTable.RowHeadersVisible = false;
			this.mSourceSegmentTable.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			stringFormat1.Alignment = System.Drawing.StringAlignment.Far;
			stringFormat1.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
			stringFormat1.LineAlignment = System.Drawing.StringAlignment.Center;
			stringFormat1.Trimming = System.Drawing.StringTrimming.Character;
			this.mSourceSegmentTable.RowIndexFormat = stringFormat1;
			this.mSourceSegmentTable.RowIndexFormatRightMargin = 5;
			this.mSourceSegmentTable.SaveColumnOrder = true;
			this.mSourceSegmentTable.SaveUniqueColumnOrder = true;
			this.mSourceSegmentTable.ScrollBars = System.Windows.Forms.ScrollBars.None;
			this.mSourceSegmentTable.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.mSourceSegmentTable.Size = new System.Drawing.Size(371, 203);
			this.mSourceSegmentTable.SupportsFind = false;
			this.mSourceSegmentTable.SyncXml = false;
			this.mSourceSegmentTable.SyncXmlChild = "Node";
			this.mSourceSegmentTable.SyncXmlFromChildValues = false;
			this.mSourceSegmentTable.SyncXmlRoot = "Root";
			this.mSourceSegmentTable.TabIndex = 0;
			this.mSourceSegmentTable.UpdateSelectedCheckBoxesInBulk = false;
			this.mSourceSegmentTable.WithinInit = false;
			// 
			// mDownButton
			// 
			this.mDownButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mDownButton.Location = new System.Drawing.Point(334, 281);
			this.mDownButton.Name = "button3";
			this.mDownButton.Size = new System.Drawing.Size(40, 33);
			this.mDownButton.TabIndex = 5;
			this.mDownButton.UseVisualStyleBackColor = true;
			// 
			// mUpButton
			// 
			this.mUpButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mUpButton.Location = new System.Drawing.Point(334, 242);
			this.mUpButton.Name = "button2";
			this.mUpButton.Size = new System.Drawing.Size(40, 33);
			this.mUpButton.TabIndex = 4;
			this.mUpButton.UseVisualStyleBackColor = true;
			// 
			// mTargetEditingPanel
			// 
			this.mTargetEditingPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mTargetEditingPanel.Location = new System.Drawing.Point(3, 236);
			this.mTargetEditingPanel.Name = "mTargetEditingPanel";
			this.mTargetEditingPanel.Size = new System.Drawing.Size(325, 121);
			this.mTargetEditingPanel.TabIndex = 2;
			// 
			// mTargetSegmentTable
			// 
			this.mTargetSegmentTable.AllowDrop = true;
			this.mTargetSegmentTable.AllowUserToAddRows = false;
			this.mTargetSegmentTable.AllowUserToDeleteRows = false;
			this.mTargetSegmentTable.AllowUserToOrderColumns = true;
			this.mTargetSegmentTable.AllowUserToResizeColumns = false;
			this.mTargetSegmentTable.AllowUserToResizeRows = false;
			this.mTargetSegmentTable.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mTargetSegmentTable.AutoCommitCheckBoxes = false;
			this.mTargetSegmentTable.AutoPatchHeaderCellsWithNonBreakingSpaces = true;
			this.mTargetSegmentTable.AutoSaveSettings = true;
			this.mTargetSegmentTable.AutoSelectOnRightClick = true;
			this.mTargetSegmentTable.AutoSize = false;
			this.mTargetSegmentTable.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.None;
			this.mTargetSegmentTable.BackgroundColor = System.Drawing.SystemColors.Window;
			this.mTargetSegmentTable.BorderColor = System.Drawing.Color.DarkGray;
			this.mTargetSegmentTable.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.mTargetSegmentTable.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
			this.mTargetSegmentTable.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.mTargetSegmentTable.CutNodeAltImage = null;
			this.mTargetSegmentTable.CutNodeImage = null;
			this.mTargetSegmentTable.CutSelection = null;
			this.mTargetSegmentTable.DefaultCellStyle = dataGridViewCellStyle2;
			this.mTargetSegmentTable.DisableOperations = 0;
			this.mTargetSegmentTable.DisplayRowIndeces = false;
			this.mTargetSegmentTable.DoubleClickedColumn = null;
			this.mTargetSegmentTable.GridColor = System.Drawing.Color.DarkGray;
			this.mTargetSegmentTable.HandleClipboardCommands = true;
			this.mTargetSegmentTable.InSetSelection = 0;
			this.mTargetSegmentTable.ListValueColumn = null;
			this.mTargetSegmentTable.Location = new System.Drawing.Point(3, 3);
			this.mTargetSegmentTable.Name = "mTargetSegmentTable";
			this.mTargetSegmentTable.Pane = null;
			this.mTargetSegmentTable.RemoveRowsOnDelete = false;
			this.mTargetSegmentTable.RemoveSelectedRowsOnDelete = false;
			this.mTargetSegmentTable.RowHeadersVisible = false;
			this.mTargetSegmentTable.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			stringFormat2.Alignment = System.Drawing.StringAlignment.Far;
			stringFormat2.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
			stringFormat2.LineAlignment = System.Drawing.StringAlignment.Center;
			stringFormat2.Trimming = System.Drawing.StringTrimming.Character;
			this.mTargetSegmentTable.ReadOnly = true;
			this.mTargetSegmentTable.RowIndexFormat = stringFormat2;
			this.mTargetSegmentTable.RowIndexFormatRightMargin = 5;
			this.mTargetSegmentTable.SaveColumnOrder = true;
			this.mTargetSegmentTable.SaveUniqueColumnOrder = true;
			this.mTargetSegmentTable.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.mTargetSegmentTable.Size = new System.Drawing.Size(377, 203);
			this.mTargetSegmentTable.SupportsFind = false;
			this.mTargetSegmentTable.SyncXml = false;
			this.mTargetSegmentTable.SyncXmlChild = "Node";
			this.mTargetSegmentTable.SyncXmlFromChildValues = false;
			this.mTargetSegmentTable.SyncXmlRoot = "Root";
			this.mTargetSegmentTable.TabIndex = 1;
			this.mTargetSegmentTable.UpdateSelectedCheckBoxesInBulk = false;
			this.mTargetSegmentTable.WithinInit = false;
			// 
			// mSourceLanguagePicker
			// 
			this.mSourceLanguagePicker.Location = new System.Drawing.Point(3, 209);
			this.mSourceLanguagePicker.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.mSourceLanguagePicker.Size = new System.Drawing.Size(150, 27);
			this.mSplitter.Panel1.Controls.Add(this.mSourceLanguagePicker);
			// 
			// mTargetLanguagePicker
			// 
			this.mTargetLanguagePicker.Location = new System.Drawing.Point(3, 209);
			this.mTargetLanguagePicker.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.mTargetLanguagePicker.Size = new System.Drawing.Size(150, 27);
			this.mSplitter.Panel2.Controls.Add(this.mTargetLanguagePicker);
			// 
			// LingoEditor
			// 
			this.ClientSize = new System.Drawing.Size(794, 562);
			this.Controls.Add(this.mSplitter);
			this.Name = "LingoEditor";
			this.mSplitter.Panel1.ResumeLayout(false);
			this.mSplitter.Panel1.PerformLayout();
			this.mSplitter.Panel2.ResumeLayout(false);
			this.mSplitter.Panel2.PerformLayout();
			this.mSplitter.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.mSourceSegmentTable)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.mTargetSegmentTable)).EndInit();
			this.ResumeLayout(false);
        }

		private LingoDatabaseGridViewPaneView mSourceSegmentTable;
		private System.Windows.Forms.Button mDownButton;
		private System.Windows.Forms.Button mUpButton;
		private TELTATRO.ControlsKit.LanguageComboBox mSourceLanguagePicker;
		private TELTATRO.ControlsKit.LanguageComboBox mTargetLanguagePicker;
		
		private System.Windows.Forms.Panel mSourceEditingPanel;
		private System.Windows.Forms.Panel mTargetEditingPanel;
		private LingoDatabaseGridViewPaneView mTargetSegmentTable;
		private TELTATRO.AppKit.CustomSplitContainer mSplitter;
		private string mSourceLanguage;
		private string mTargetLanguage;
		
		public override LingoGridViewPaneView SourceSegmentTable
		{
			get { return this.mSourceSegmentTable; }
			protected set {
				LingoDatabaseGridViewPaneView paneView = value as LingoDatabaseGridViewPaneView;
				if (paneView != null) {
					this.mSourceSegmentTable = paneView;
				}
			}
		}
		
		public override LingoGridViewPaneView TargetSegmentTable
		{
			get { return this.mTargetSegmentTable; }
			protected set {
				LingoDatabaseGridViewPaneView paneView = value as LingoDatabaseGridViewPaneView;
				if (paneView != null) {
					this.mTargetSegmentTable = paneView;
				}
			}
		}
		
		internal override string SourceLanguage
		{
			get { return this.mSourceLanguage; }
			set {
				if (this.mSourceLanguage == value) {
					return;
				}
				this.mSourceLanguage = value;
				try {
					this.Loading++;
					
					this.mSourceLanguagePicker.SelectedItem = value;
				} finally {
					this.Loading--;
				}
			}
		}
		internal override string TargetLanguage
		{
			get { return this.mTargetLanguage; }
			set {
				if (this.mTargetLanguage == value) {
					return;
				}
				this.mTargetLanguage = value;
				try {
					this.Loading++;
					
					this.mTargetLanguagePicker.SelectedItem = value;
					
				} finally {
					this.Loading--;
				}
			}
		}
		public override TELTATRO.AppKit.ITokenizedString Original {
			get { 
				return TELTATRO.TextUtilitiesKit.TokenizedString.Create(this.SourceSegmentEditor.TextControl.GetSegment());
				
			}
			set { 
				string s = value == null ? string.Empty : value.XliffString;
				if (s == "" || s.Trim() == "") {
					s = "\u00a0";
				}
				this.SourceSegmentEditor.TextControl.LoadSegment(s, this.SourceLanguage, this.Editor.CurrentUrl.AddExtension(TELTATRO.XliffKit.XliffFile.Extension));
				if (this.SourceSegmentTable.DisableOperations == 0) {
					this.BoxView_ContentChanged(null, null);
				}
				
				this.SourceSegmentEditor.TextControl.BoxView.ContentChanged -= new EventHandler(this.BoxView_ContentChanged);
				this.SourceSegmentEditor.TextControl.BoxView.ContentChanged += new EventHandler(this.BoxView_ContentChanged);
			}
		}
		protected override TELTATRO.AppKit.OverwriteMode UploadSetting
		{
			get { return TELTATRO.AppKit.OverwriteMode.ShowDialog; }
		}
		
		public LingoDatabaseEditorPaneView()
		{
			this.InitializeComponent();
		}
		
		#region 'Methods'
		
		public override void HighlightRowStatus(int rowIndex, TELTATRO.LingoProjectKit.SegmentStatus status)
		{
		}
		
		
		protected override void InitTargetBox(TELTATRO.XmlTextKit.BoxViewHostControl boxViewHostControl)
		{
			
			boxViewHostControl.InitAsTextEditSegmentOnly();
			boxViewHostControl.LayoutSettings.ShowTags = true;
			
			
			boxViewHostControl.LayoutSettings.ShowInnerTagsOnly = true;
			boxViewHostControl.LayoutSettings.ShowMarkers = true;
			boxViewHostControl.ViewSettings.ShowBlocks = false;
			
			boxViewHostControl.ViewSettings.ReadOnly = false;
			
			
			boxViewHostControl.ViewSettings.EnableIntelliSense = false;
			
			
			
			
		}
		
		protected override void InitSourceBox(TELTATRO.XmlTextKit.BoxViewHostControl boxViewHostControl)
		{
			
			boxViewHostControl.InitAsTextEditSegmentOnly();
			boxViewHostControl.LayoutSettings.ShowTags = true;
			
			
			boxViewHostControl.LayoutSettings.ShowInnerTagsOnly = true;
			boxViewHostControl.LayoutSettings.ShowMarkers = true;
			boxViewHostControl.ViewSettings.ShowBlocks = false;
			
			boxViewHostControl.ViewSettings.ReadOnly = false;
			
			
			boxViewHostControl.ViewSettings.EnableIntelliSense = false;
			
			
			
			
		}
		
		protected override void BuildContextMenu(ContextMenuStrip ms)
		{
			base.BuildContextMenu(ms);
		}
		
		
		public override void Init(LingoEditor ed)
		{
			
			this.Editor = ed;
			try
			{
				this.SuspendLayout();
				
				
				this.SourceSegmentTable.CutNodeImage = TELTATRO.AppKit.ExternalImageManager.Shared.GetImage(new TELTATRO.CoreKit.Url("resources:Images/CutNode.bmp"));
				this.SourceSegmentTable.CutNodeAltImage = TELTATRO.AppKit.ExternalImageManager.Shared.GetImage(new TELTATRO.CoreKit.Url("resources:Images/CutNodeAlt.bmp"));
				this.SourceSegmentTable.ContextMenuStrip = TELTATRO.AppKit.Command.NewContextMenuStrip(this);
				this.BuildContextMenu(this.SourceSegmentTable.ContextMenuStrip);
				this.SourceSegmentTable.Sorted += new EventHandler(this.SourceSegments_Sorted);
				this.SourceSegmentTable.Scroll += new ScrollEventHandler(this.SourceSegmentTable_Scroll);
				this.SourceSegmentTable.MouseWheel += new MouseEventHandler(this.SourceSegmentTable_MouseWheel);
				this.SourceSegmentTable.CellContentDoubleClick += new DataGridViewCellEventHandler(this.Table_CellContentDoubleClick);
				this.SourceSegmentTable.SelectionChanged += new EventHandler(this.SourceSegmentTable_SelectionChanged);
				this.TargetSegmentTable.CutNodeImage = TELTATRO.AppKit.ExternalImageManager.Shared.GetImage(new TELTATRO.CoreKit.Url("resources:Images/CutNode.bmp"));
				this.TargetSegmentTable.CutNodeAltImage = TELTATRO.AppKit.ExternalImageManager.Shared.GetImage(new TELTATRO.CoreKit.Url("resources:Images/CutNodeAlt.bmp"));
				this.TargetSegmentTable.ContextMenuStrip = TELTATRO.AppKit.Command.NewContextMenuStrip(this);
				this.BuildContextMenu(this.TargetSegmentTable.ContextMenuStrip);
				this.TargetSegmentTable.Sorted += new EventHandler(this.TargetSegments_Sorted);
				this.TargetSegmentTable.Scroll += new ScrollEventHandler(this.TargetSegmentTable_Scroll);
				this.TargetSegmentTable.MouseWheel += new MouseEventHandler(this.TargetSegmentTable_MouseWheel);
				this.TargetSegmentTable.CellContentDoubleClick += new DataGridViewCellEventHandler(this.Table_CellContentDoubleClick);
				this.TargetSegmentTable.SelectionChanged += new EventHandler(this.TargetSegmentTable_SelectionChanged);
				
				this.mSplitter.Dock = DockStyle.Fill;
				
				this.mSplitter.RegistryName = this.Editor.RegistryRoot + "_1";
				
				this.SourceSegmentEditor = new LingoXmlControlTextEditor();
				this.SourceSegmentEditor.CanUseToolStrips = false;
				this.SourceSegmentEditor.Init(null, this.Editor, true);
				
				this.SourceSegmentEditor.CanSave = false;
				this.SourceSegmentEditor.CanAutoReload = false;
				this.InitSourceBox(this.SourceSegmentEditor.TextControl);
				this.SourceSegmentEditor.Dock = DockStyle.Fill;
				this.mSourceEditingPanel.Controls.Add(this.SourceSegmentEditor);
				this.SourceSegmentEditor.Run();
				this.TargetSegmentEditor = new LingoXmlControlTextEditor();
				this.TargetSegmentEditor.CanUseToolStrips = false;
				this.TargetSegmentEditor.Init(null, this.Editor, true);
				
				this.TargetSegmentEditor.CanSave = false;
				this.TargetSegmentEditor.CanAutoReload = false;
				this.InitTargetBox(this.TargetSegmentEditor.TextControl);
				this.TargetSegmentEditor.Dock = DockStyle.Fill;
				this.mTargetEditingPanel.Controls.Add(this.TargetSegmentEditor);
				this.TargetSegmentEditor.Run();
				this.mSourceLanguagePicker.SelectedValueChanged += new EventHandler(this.mSourceLanguagePicker_SelectedValueChanged);
				this.mTargetLanguagePicker.SelectedValueChanged += new EventHandler(this.mTargetLanguagePicker_SelectedValueChanged);
				this.mSourceLanguagePicker.DropDown += new EventHandler(mSourceLanguagePicker_DropDown);
				this.mTargetLanguagePicker.DropDown += new EventHandler(mTargetLanguagePicker_DropDown);
				this.mUpButton.Click += new EventHandler(this.mUpButton_Click);
				this.mDownButton.Click += new EventHandler(this.mDownButton_Click);
				Bitmap UpButtonImage = (Bitmap)TELTATRO.AppKit.ExternalImageManager.Shared.GetImage(new TELTATRO.CoreKit.Url("resources:Images/MoveUp.bmp"));
				if (UpButtonImage != null) {
					UpButtonImage.MakeTransparent();
					this.mUpButton.Image = UpButtonImage;
				}
				Bitmap DownButtonImage = (Bitmap)TELTATRO.AppKit.ExternalImageManager.Shared.GetImage(new TELTATRO.CoreKit.Url("resources:Images/MoveDown.bmp"));
				if (DownButtonImage != null) {
					DownButtonImage.MakeTransparent();
					this.mDownButton.Image = DownButtonImage;
				}
				ToolTip tt = new ToolTip();
				tt.AutoPopDelay = 5000;
				tt.InitialDelay = 1000;
				tt.ReshowDelay = 500;
				tt.ShowAlways = true;
				tt.SetToolTip(this.mUpButton, "Move to Previous Segment (Ctrl+Up)");
				tt.SetToolTip(this.mDownButton, "Move to Next Segment (Ctrl+Down)");
				// The tooltip goes with the pane.
				this.Disposed += delegate { tt.Dispose(); };
				
				this.SourceSegmentTable.SelectedSegmentControl = this.SourceSegmentEditor.TextControl;
				this.TargetSegmentTable.SelectedSegmentControl = this.TargetSegmentEditor.TextControl;
			}
			finally
			{
				this.ResumeLayout();
			}
		}
		
		void mTargetLanguagePicker_DropDown(object sender, EventArgs e)
		{
			this.ResizeDropDown(this.mTargetLanguagePicker);
		}
		
		void mSourceLanguagePicker_DropDown(object sender, EventArgs e)
		{
			this.ResizeDropDown(this.mSourceLanguagePicker);
		}
		
		private void ResizeDropDown(ComboBox comboBox)
		{
			using (Graphics g = this.CreateGraphics()) {
				int width = comboBox.Width;
				foreach (object item in comboBox.Items) {
					SizeF size = g.MeasureString(item.ToString(), comboBox.Font);
					width = Math.Max(Convert.ToInt32(size.Width), width);
				}
				width = width + 10;
				comboBox.DropDownWidth = width;
			}
		}
		
		
		
		protected void mSourceLanguagePicker_SelectedValueChanged(object sender, System.EventArgs e)
		{
			if (this.Loading > 0)
			{
				return;
			}
			
			try {
				this.Loading++;
				if (this.SourceSegmentTable.SelectedRows.Count == 0 || this.CheckIfLanguagesMatch()) {
					this.mSourceLanguagePicker.SelectedItem = this.mSourceLanguage;
					return;
				}
			} finally {
				this.Loading--;
			}
			Operation op = OperationOriginator.StartOperation("Source Language");
			SourceSegmentTable.RunSetOperation(SourceSegmentTable.SelectedRows[0].Index, "SourceLanguage", ((mSourceLanguagePicker.SelectedItem as DialogItem).Value as string));
			op.TryRunWithUI();
		}
		
		protected void mTargetLanguagePicker_SelectedValueChanged(object sender, System.EventArgs e)
		{
			if (this.Loading > 0)
			{
				return;
			}
			try {
				this.Loading++;
				if (this.TargetSegmentTable.SelectedRows.Count == 0 || this.CheckIfLanguagesMatch())
				{
					this.mTargetLanguagePicker.SelectedItem = this.mTargetLanguage;
					return;
				}
			} finally {
				this.Loading--;
			}
			Operation op = OperationOriginator.StartOperation("Target Language");
			TargetSegmentTable.RunSetOperation(TargetSegmentTable.SelectedRows[0].Index, "TargetLanguage", ((this.mTargetLanguagePicker.SelectedItem as DialogItem).Value as string));
			op.TryRunWithUI();
		}
		
		private void TargetSegmentTable_SelectionChanged(object sender, EventArgs e)
		{
			if (TargetSegmentTable.SelectedRows.Count != 1) {
				return;
			}
			int row = TargetSegmentTable.SelectedRows[0].Index;
			this.TargetLanguage = TELTATRO.XmlKit.XmlNodeWrapper.GetAttributeString(TargetSegmentTable["TargetLanguage", row].Tag as XmlNode, "xml:lang", string.Empty);
		}
		
		private void SourceSegmentTable_SelectionChanged(object sender, EventArgs e)
		{
			if (SourceSegmentTable.SelectedRows.Count != 1) {
				return;
			}
			int row = SourceSegmentTable.SelectedRows[0].Index;
			this.SourceLanguage = TELTATRO.XmlKit.XmlNodeWrapper.GetAttributeString(SourceSegmentTable["SourceLanguage", row].Tag as XmlNode, "xml:lang", string.Empty);
		}
		
		private bool CheckIfLanguagesMatch()
		{
			DialogItem sourceItem = this.mSourceLanguagePicker.SelectedItem as DialogItem;
			DialogItem targetItem = this.mTargetLanguagePicker.SelectedItem as DialogItem;
			
			string sourceCode = null;
			string targetCode = null;
			if (sourceItem != null) {
				sourceCode = sourceItem.Value as string;
			}
			if (targetItem != null) {
				targetCode = targetItem.Value as string;
			}
			if (sourceCode == targetCode && sourceCode != null) {
				this.Editor.UA.ReportException("Source and target languages cannot match");
				return true;
			}
			return false;
		}
		
		protected override bool OnEditMoveDownCommand(CommandContext cc)
		{
			if (cc.InUpdate) {
				return base.OnEditMoveDownCommand(cc);
			}
			if (this.ReportTagProblem()) {
				cc.Aborted = true;
				return true;
			}
			return base.OnEditMoveDownCommand(cc);
		}
		
		protected override bool OnEditMoveUpCommand(CommandContext cc)
		{
			if (cc.InUpdate) {
				return base.OnEditMoveUpCommand(cc);
			}
			if (this.ReportTagProblem()) {
				cc.Aborted = true;
				return true;
			}
			return base.OnEditMoveUpCommand(cc);
		}
		protected override bool OnEditCopySourceCommand(CommandContext cc)
		{
			if (cc.InUpdate) {
				cc.Enabled = this.SourceSegmentTable.SelectedRows.Count == 1;
				return true;
			}
			Operation op = OperationOriginator.StartOperation("Revert");
			this.NewTranslation = this.Original;
			
			op.Run();
			
			return true;
		}
		#endregion
	}
}
