/*
 * Sets up a translation pane: two segment tables (source and translation) side by side in an inner
 * splitter, each above its own editing box, and a suggestions grid below them in an outer
 * splitter. The constructor only builds the designer layout. Init must run next: it creates the
 * two segment editors and links each to its table, and for non-worker editors it wires table
 * events, splitter persistence, the suggestions table and the buttons. LoadSuggestions fills the
 * grid from the editor's translation cache for the current Original and may auto-fill the
 * translation. A user's choice in the grid, or a command, goes through RetrieveSuggestion into
 * NewTranslation. The shared Loading counter keeps these paths from re-entering one another.
 */
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.GridViewEditorKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoProjectKit;
using TELTATRO.LingoTranslationDictionaryKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.XliffKit;
using TELTATRO.XmlEditorKit;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
namespace TELTATRO.LingoEditorKit
{
    /// <summary>
    /// Subclasses can change how the suggestions table is set up and how the delete command works,
    /// because InitSuggestionsTable and OnEditDeleteCommand are virtual.
    /// </summary>
    public class LingoEditorPaneView : BaseLingoEditorPaneView
    {
        /// <summary>
        /// Horizontal splitter: its top panel holds the inner splitter and its bottom panel holds
        /// the suggestions grid.
        /// </summary>
        private CustomSplitContainer mOuterSplitter;
        /// <summary>
        /// Keeps the default orientation. Panel1 holds the source table and its box; Panel2 holds
        /// the target table, its box and the three navigation buttons.
        /// </summary>
        private CustomSplitContainer mInnerSplitter;
        private Panel mSourceEditingPanel;
        private Panel mTargetEditingPanel;
        /// <summary>
        /// Grid of translation-memory matches with four columns: match percent, source,
        /// translation, and a last column that fills the remaining width and cannot be resized.
        /// </summary>
        private SuggestionsDataGridView mSuggestions;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn4;
        private Button mDownButton;
        private Button mUpButton;
        private Button mAcceptAndMoveDown;
        /// <summary>
        /// Read-only, full-row-select table with no scroll bars; scrolling and sorting are reported
        /// through the handlers Init attaches.
        /// </summary>
        private LingoGridViewPaneView mSourceSegmentTable;
        /// <summary>
        /// Unlike the source table, this one accepts drops, supports Replace and keeps its default
        /// scroll bars.
        /// </summary>
        private LingoGridViewPaneView mTargetSegmentTable;
        /// <summary>
        /// Created only in Init for non-worker editors, so it stays null otherwise; Dispose checks
        /// for that.
        /// </summary>
        private ToolTip mToolTip;

        /// <summary>
        /// Builds the control tree with layout suspended on every container and BeginInit/EndInit
        /// around each grid, so property changes are applied in one pass at the end. The two
        /// segment tables share the same header style object and the same default cell style
        /// object, so changing a property on either object changes both tables. All locations and
        /// sizes set here are design-time values; for non-worker editors Init docks the splitters
        /// to fill the pane instead.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Arial Unicode MS", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Drawing.StringFormat stringFormat1 = new System.Drawing.StringFormat();
            System.Drawing.StringFormat stringFormat2 = new System.Drawing.StringFormat();
            System.Drawing.StringFormat stringFormat3 = new System.Drawing.StringFormat();
            mOuterSplitter = new TELTATRO.AppKit.CustomSplitContainer();
            mInnerSplitter = new CustomSplitContainer();
            mSourceEditingPanel = new Panel();
            mSourceSegmentTable = new LingoGridViewPaneView();
            mDownButton = new System.Windows.Forms.Button();
            mUpButton = new System.Windows.Forms.Button();
            mAcceptAndMoveDown = new System.Windows.Forms.Button();
            mTargetEditingPanel = new System.Windows.Forms.Panel();
            mTargetSegmentTable = new LingoGridViewPaneView();
            mSuggestions = new SuggestionsDataGridView();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn4 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            mOuterSplitter.Panel1.SuspendLayout();
            mOuterSplitter.Panel2.SuspendLayout();
            mOuterSplitter.SuspendLayout();
            mInnerSplitter.Panel1.SuspendLayout();
            mInnerSplitter.Panel2.SuspendLayout();
            mInnerSplitter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(mSourceSegmentTable)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(mTargetSegmentTable)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(mSuggestions)).BeginInit();
            this.SuspendLayout();
            // 
            // mOuterSplitter
            // 
            mOuterSplitter.AutoChangeLayout = false;
            mOuterSplitter.Location = new System.Drawing.Point(12, 12);
            mOuterSplitter.Name = "mOuterSplitter";
            mOuterSplitter.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // mOuterSplitter.Panel1
            // 
            this.mOuterSplitter.Panel1.Controls.Add(this.mInnerSplitter);
            // 
            // mOuterSplitter.Panel2
            // 
            this.mOuterSplitter.Panel2.Controls.Add(this.mSuggestions);
            mOuterSplitter.RegistryName = null;
            mOuterSplitter.Size = new System.Drawing.Size(770, 538);
            mOuterSplitter.SplitterDistance = 369;
            mOuterSplitter.TabIndex = 3;
            // 
            // mInnerSplitter
            // 
            mInnerSplitter.AutoChangeLayout = false;
            mInnerSplitter.Location = new System.Drawing.Point(3, 3);
            mInnerSplitter.Name = "mInnerSplitter";
            // 
            // mInnerSplitter.Panel1
            // 
            this.mInnerSplitter.Panel1.Controls.Add(this.mSourceEditingPanel);
            this.mInnerSplitter.Panel1.Controls.Add(this.mSourceSegmentTable);
            // 
            // mInnerSplitter.Panel2
            // 
            this.mInnerSplitter.Panel2.Controls.Add(this.mDownButton);
            this.mInnerSplitter.Panel2.Controls.Add(this.mUpButton);
            this.mInnerSplitter.Panel2.Controls.Add(this.mAcceptAndMoveDown);
            this.mInnerSplitter.Panel2.Controls.Add(this.mTargetEditingPanel);
            this.mInnerSplitter.Panel2.Controls.Add(this.mTargetSegmentTable);
            this.mInnerSplitter.RegistryName = null;
            this.mInnerSplitter.Size = new System.Drawing.Size(764, 363);
            this.mInnerSplitter.SplitterDistance = 377;
            this.mInnerSplitter.TabIndex = 3;
            // 
            // mSourceEditingPanel
            // 
            mSourceEditingPanel.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right)));
            mSourceEditingPanel.Location = new System.Drawing.Point(3, 242);
            mSourceEditingPanel.Name = "mSourceEditingPanel";
            mSourceEditingPanel.Size = new System.Drawing.Size(371, 121);
            mSourceEditingPanel.TabIndex = 1;
            // 
            // mSourceSegmentTable
            // 
            this.mSourceSegmentTable.AllowUserToAddRows = false;
            this.mSourceSegmentTable.AllowUserToDeleteRows = false;
            this.mSourceSegmentTable.AllowUserToOrderColumns = true;
            this.mSourceSegmentTable.AllowUserToResizeColumns = false;
            this.mSourceSegmentTable.AllowUserToResizeRows = false;
            this.mSourceSegmentTable.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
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
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.Color.Black;
            this.mSourceSegmentTable.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.mSourceSegmentTable.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.mSourceSegmentTable.CutNodeAltImage = null;
            this.mSourceSegmentTable.CutNodeImage = null;
            this.mSourceSegmentTable.CutSelection = null;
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
            this.mSourceSegmentTable.Size = new System.Drawing.Size(371, 233);
            this.mSourceSegmentTable.SupportsFind = false;
            this.mSourceSegmentTable.SupportsReplace = false;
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
            mDownButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            mDownButton.Location = new System.Drawing.Point(334, 320);
            mDownButton.Name = "button3";
            mDownButton.Size = new System.Drawing.Size(36, 36);
            mDownButton.TabIndex = 5;
            mDownButton.UseVisualStyleBackColor = true;
            // 
            // mUpButton
            // 
            mUpButton.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            mUpButton.Location = new System.Drawing.Point(334, 281);
            mUpButton.Name = "button2";
            mUpButton.Size = new System.Drawing.Size(36, 36);
            mUpButton.TabIndex = 4;
            mUpButton.UseVisualStyleBackColor = true;
            // 
            // mAcceptAndMoveDown
            // 
            mAcceptAndMoveDown.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            mAcceptAndMoveDown.Location = new System.Drawing.Point(334, 242);
            mAcceptAndMoveDown.Name = "mAcceptAndMoveDown";
            mAcceptAndMoveDown.Size = new System.Drawing.Size(36, 36);
            mAcceptAndMoveDown.TabIndex = 3;
            mAcceptAndMoveDown.UseVisualStyleBackColor = true;
            // 
            // mTargetEditingPanel
            // 
            mTargetEditingPanel.Anchor = ((AnchorStyles)(((AnchorStyles.Bottom | AnchorStyles.Left) | AnchorStyles.Right)));
            mTargetEditingPanel.Location = new System.Drawing.Point(3, 242);
            mTargetEditingPanel.Name = "mTargetEditingPanel";
            mTargetEditingPanel.Size = new System.Drawing.Size(325, 121);
            mTargetEditingPanel.TabIndex = 2;
            // 
            // mTargetSegmentTable
            // 
            mTargetSegmentTable.AllowDrop = true;
            this.mTargetSegmentTable.AllowUserToAddRows = false;
            this.mTargetSegmentTable.AllowUserToDeleteRows = false;
            this.mTargetSegmentTable.AllowUserToOrderColumns = true;
            this.mTargetSegmentTable.AllowUserToResizeColumns = false;
            this.mTargetSegmentTable.AllowUserToResizeRows = false;
            this.mTargetSegmentTable.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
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
            this.mTargetSegmentTable.Size = new System.Drawing.Size(377, 233);
            this.mTargetSegmentTable.SupportsFind = false;
            this.mTargetSegmentTable.SupportsReplace = true;
            this.mTargetSegmentTable.SyncXml = false;
            this.mTargetSegmentTable.SyncXmlChild = "Node";
            this.mTargetSegmentTable.SyncXmlFromChildValues = false;
            this.mTargetSegmentTable.SyncXmlRoot = "Root";
            this.mTargetSegmentTable.TabIndex = 1;
            this.mTargetSegmentTable.UpdateSelectedCheckBoxesInBulk = false;
            this.mTargetSegmentTable.WithinInit = false;
            // 
            // mSuggestions
            // 
            mSuggestions.AutoCommitCheckBoxes = false;
            mSuggestions.AutoPatchHeaderCellsWithNonBreakingSpaces = true;
            mSuggestions.AutoSaveSettings = true;
            mSuggestions.AutoSelectOnRightClick = true;
            mSuggestions.BorderColor = System.Drawing.Color.DarkGray;
            mSuggestions.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            mSuggestions.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            mSuggestions.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewTextBoxColumn2,
            this.dataGridViewTextBoxColumn3,
            this.dataGridViewTextBoxColumn4});
            mSuggestions.DisplayRowIndeces = true;
            mSuggestions.HandleClipboardCommands = true;
            mSuggestions.ListValueColumn = null;
            mSuggestions.Location = new System.Drawing.Point(0, 0);
            mSuggestions.Name = "mSuggestions";
            mSuggestions.RemoveRowsOnDelete = false;
            mSuggestions.RemoveSelectedRowsOnDelete = false;
            stringFormat3.Alignment = System.Drawing.StringAlignment.Far;
            stringFormat3.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.None;
            stringFormat3.LineAlignment = System.Drawing.StringAlignment.Center;
            stringFormat3.Trimming = System.Drawing.StringTrimming.Character;
            mSuggestions.RowIndexFormat = stringFormat3;
            mSuggestions.RowIndexFormatRightMargin = 5;
            mSuggestions.SaveColumnOrder = true;
            mSuggestions.SaveUniqueColumnOrder = true;
            mSuggestions.Size = new System.Drawing.Size(764, 162);
            mSuggestions.SupportsFind = false;
            mSuggestions.SupportsReplace = false;
            mSuggestions.SyncXml = false;
            mSuggestions.SyncXmlChild = "Node";
            mSuggestions.SyncXmlFromChildValues = false;
            mSuggestions.SyncXmlRoot = "Root";
            mSuggestions.TabIndex = 0;
            mSuggestions.UpdateSelectedCheckBoxesInBulk = false;
            mSuggestions.WithinInit = false;
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.HeaderText = "% Match";
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.HeaderText = "Source";
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.HeaderText = "Translation";
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.ReadOnly = true;
            this.dataGridViewTextBoxColumn3.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // dataGridViewTextBoxColumn4
            // 
            this.dataGridViewTextBoxColumn4.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn4.HeaderText = "";
            this.dataGridViewTextBoxColumn4.Name = "dataGridViewTextBoxColumn4";
            this.dataGridViewTextBoxColumn4.ReadOnly = true;
            this.dataGridViewTextBoxColumn4.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // LingoEditorPaneView
            // 
            this.ClientSize = new System.Drawing.Size(794, 562);
            this.Controls.Add(mOuterSplitter);
            this.Name = "LingoEditor";
            mOuterSplitter.Panel1.ResumeLayout(false);
            mOuterSplitter.Panel2.ResumeLayout(false);
            mOuterSplitter.ResumeLayout(false);
            mInnerSplitter.Panel1.ResumeLayout(false);
            mInnerSplitter.Panel1.PerformLayout();
            mInnerSplitter.Panel2.ResumeLayout(false);
            mInnerSplitter.Panel2.PerformLayout();
            mInnerSplitter.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(mSourceSegmentTable)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(mTargetSegmentTable)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(mSuggestions)).EndInit();
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Left part of table (source)
        /// </summary>
        public override LingoGridViewPaneView SourceSegmentTable
        {
            get { return mSourceSegmentTable; }
            // Assigning only changes the field. The control placed in the splitter panel by
            // InitializeComponent stays in place, while Init, Dispose and HighlightRowStatus then
            // act on the new table.
            protected set { mSourceSegmentTable = value; }
        }
        /// <summary>
        /// Right part of table (translation)
        /// </summary>
        public override LingoGridViewPaneView TargetSegmentTable
        {
            get { return mTargetSegmentTable; }
            protected set { mTargetSegmentTable = value; }
        }

        /// <summary>
        /// The original version of the text to be translated.
        /// </summary>
        public override ITokenizedString Original
        {
            get { return base.Original; }
            // The setter passes straight to the base; LoadSuggestions reads Original as the key
            // into the translation cache.
            set
            {
                base.Original = value;
            }
        }

        /// <summary>
        /// Only the layout exists after this; the segment editors, context menus and handlers are
        /// null or absent until Init runs.
        /// </summary>
        public LingoEditorPaneView()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Each handler is detached before the grid is disposed, and the field is set to
                // null so a second Dispose call skips this block.
                if (mSuggestions != null)
                {
                    mSuggestions.SelectionChanged -= mSuggestions_SelectionChanged;
                    mSuggestions.Dispose();
                    mSuggestions = null;
                }
                if (mToolTip != null)
                {
                    mToolTip.Dispose();
                    mToolTip = null;
                }
                // The tables are not disposed here; base.Dispose disposes them with the rest of
                // the child controls. Removing a handler that was never attached does nothing in
                // C#, so this is harmless for worker editors, where Init attached none.
                if (SourceSegmentTable != null)
                {
                    SourceSegmentTable.Resize -= SourceSegmentTable_Resize;
                    SourceSegmentTable.Sorted -= SourceSegments_Sorted;
                    SourceSegmentTable.Scroll-= SourceSegmentTable_Scroll;
                    SourceSegmentTable.MouseWheel -= SourceSegmentTable_MouseWheel;
                    SourceSegmentTable.CellContentDoubleClick -= Table_CellContentDoubleClick;
                }
                // Resize is not removed here because Init attaches it only to the source table.
                if (TargetSegmentTable != null)
                {
                    TargetSegmentTable.Sorted -= TargetSegments_Sorted;
                    TargetSegmentTable.Scroll-= TargetSegmentTable_Scroll;
                    TargetSegmentTable.MouseWheel -= TargetSegmentTable_MouseWheel;
                    TargetSegmentTable.CellContentDoubleClick -= Table_CellContentDoubleClick;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Paints the "Source" cell of the source table and the "Translation" cell of the target
        /// table at the same row index, so both tables must hold the same rows in the same order.
        /// Statuses other than the four listed return early and leave the row's colour as it was.
        /// </summary>
        public override void HighlightRowStatus(int rowIndex, SegmentStatus status)
        {
            Color c;
            switch (status)
            {
                case SegmentStatus.Approved:
                    c = kApprovedColor;
                    break;

                case SegmentStatus.Exact:
                    c = kExactMatchColor;
                    break;

                case SegmentStatus.Fuzzy:
                    c = kFuzzyMatchColor;
                    break;

                case SegmentStatus.Unstarted:
                    c = kUntranslatedColor;
                    break;

                default:
                    return;
            }
            // The indexer looks up the column by name, and an out-of-range rowIndex throws before
            // either cell is painted.
            SourceSegmentTable["Source", rowIndex].Style.BackColor = c;
            TargetSegmentTable["Translation", rowIndex].Style.BackColor = c;
        }

        /// <summary>
        /// The segment editors are built for every editor, worker or not. Images, context menus,
        /// event handlers, splitter persistence and the suggestions table are set up only when the
        /// editor is not a worker. SuspendLayout is paired with ResumeLayout in the finally block,
        /// so layout resumes even if setup throws.
        /// </summary>
        public override void Init(LingoEditor ed)
        {
            // Set first because the segment editors' Init receives it and the registry names below
            // are built from its RegistryRoot.
            Editor = ed;
            try
            {
                SuspendLayout();
                // Both editors are built the same way: no tool strips, no URL, no saving or
                // auto-reload. They differ only in InitSourceBox versus InitTargetBox and in the
                // panel they fill.
                SourceSegmentEditor = new LingoXmlControlTextEditor();
                SourceSegmentEditor.CanUseToolStrips = false;
                SourceSegmentEditor.Init((IUrl)null, Editor, true);
                SourceSegmentEditor.CanSave = false;
                SourceSegmentEditor.CanAutoReload = false;
                InitSourceBox(SourceSegmentEditor.TextControl);
                SourceSegmentEditor.Dock = DockStyle.Fill;
                mSourceEditingPanel.Controls.Add(SourceSegmentEditor);
                // Run is called only after the editor has been docked into its panel.
                SourceSegmentEditor.Run();
                
                TargetSegmentEditor = new LingoXmlControlTextEditor();
                TargetSegmentEditor.CanUseToolStrips = false;
                TargetSegmentEditor.Init((IUrl)null, Editor, true);
                TargetSegmentEditor.CanSave = false;
                TargetSegmentEditor.CanAutoReload = false;
                InitTargetBox(TargetSegmentEditor.TextControl);
                TargetSegmentEditor.Dock = DockStyle.Fill;
                mTargetEditingPanel.Controls.Add(TargetSegmentEditor);
                TargetSegmentEditor.Run();

                // Links each table to its editing box, so the selected segment's text goes to the
                // matching editor.
                SourceSegmentTable.SelectedSegmentControl = SourceSegmentEditor.TextControl;
                TargetSegmentTable.SelectedSegmentControl = TargetSegmentEditor.TextControl;

                // Worker editors skip everything below, so their tables get no images, menus or
                // handlers and the buttons get no click handlers.
                if (!ed.IsWorker)
                {
                    // Each table loads its own copy of the cut-node images through the shared
                    // image manager.
                    SourceSegmentTable.CutNodeImage = AppKit.ExternalImageManager.Shared.GetImage(new Url("resources:Images/CutNode.bmp"));
                    SourceSegmentTable.CutNodeAltImage = AppKit.ExternalImageManager.Shared.GetImage(new Url("resources:Images/CutNodeAlt.bmp"));
                    // Each table gets its own strip. BuildContextMenu adds nothing in this class,
                    // so any items come from the strip factory or from an override.
                    SourceSegmentTable.ContextMenuStrip = AppKit.Command.NewContextMenuStrip(this);
                    // Only the source table reacts to resizing.
                    SourceSegmentTable.Resize += SourceSegmentTable_Resize;
                    BuildContextMenu(SourceSegmentTable.ContextMenuStrip);

                    SourceSegmentTable.Sorted += SourceSegments_Sorted;
                    SourceSegmentTable.Scroll += SourceSegmentTable_Scroll;
                    SourceSegmentTable.MouseWheel += SourceSegmentTable_MouseWheel;
                    SourceSegmentTable.CellContentDoubleClick += Table_CellContentDoubleClick;

                    TargetSegmentTable.CutNodeImage = AppKit.ExternalImageManager.Shared.GetImage(new Url("resources:Images/CutNode.bmp"));
                    TargetSegmentTable.CutNodeAltImage = AppKit.ExternalImageManager.Shared.GetImage(new Url("resources:Images/CutNodeAlt.bmp"));
                    TargetSegmentTable.ContextMenuStrip = AppKit.Command.NewContextMenuStrip(this);
                    BuildContextMenu(TargetSegmentTable.ContextMenuStrip);

                    TargetSegmentTable.Sorted += TargetSegments_Sorted;
                    TargetSegmentTable.Scroll += TargetSegmentTable_Scroll;
                    TargetSegmentTable.MouseWheel += TargetSegmentTable_MouseWheel;
                    TargetSegmentTable.CellContentDoubleClick += Table_CellContentDoubleClick;

                    // Docking replaces the design-time location and size set in
                    // InitializeComponent.
                    mOuterSplitter.Dock = DockStyle.Fill;
                    // The splitters use different suffixes so that each one stores its position
                    // under its own registry name.
                    mOuterSplitter.RegistryName = Editor.RegistryRoot + "_1";
                    mInnerSplitter.Dock = DockStyle.Fill;
                    mInnerSplitter.RegistryName = Editor.RegistryRoot + "_2";
                    InitSuggestionsTable(mSuggestions);

                    // These are attached once per Init, so calling Init twice would run each click
                    // handler twice.
                    mAcceptAndMoveDown.Click += mAcceptAndMoveDown_Click;
                    mUpButton.Click += mUpButton_Click;
                    mDownButton.Click += mDownButton_Click;

                    // The image is cast to Bitmap because MakeTransparent is defined there. With
                    // no argument it treats the colour of the bottom-left pixel as transparent. A
                    // missing image leaves the button without one rather than failing.
                    Bitmap acceptImage = (Bitmap)AppKit.ExternalImageManager.Shared.GetImage(new Url("resources:Images/AcceptAndMoveDown.bmp"));
                    if (acceptImage != null)
                    {
                        acceptImage.MakeTransparent();
                        mAcceptAndMoveDown.Image = acceptImage;
                    }
                    Bitmap upImage = (Bitmap)AppKit.ExternalImageManager.Shared.GetImage(new Url("resources:Images/MoveUp.bmp"));
                    if (upImage != null)
                    {
                        upImage.MakeTransparent();
                        mUpButton.Image = upImage;
                    }
                    Bitmap downImage = (Bitmap)AppKit.ExternalImageManager.Shared.GetImage(new Url("resources:Images/MoveDown.bmp"));
                    if (downImage != null)
                    {
                        downImage.MakeTransparent();
                        mDownButton.Image = downImage;
                    }

                    // The delays are in milliseconds: a tip appears after 1 s, stays for 5 s, and
                    // reappears after 0.5 s when moving between buttons. ShowAlways also shows
                    // tips when the form is inactive.
                    ToolTip tt = mToolTip = new ToolTip();
                    tt.AutoPopDelay = 5000;
                    tt.InitialDelay = 1000;
                    tt.ReshowDelay = 500;
                    tt.ShowAlways = true;
                    tt.SetToolTip(mAcceptAndMoveDown, "Confirm Translation (Enter)");
                    tt.SetToolTip(mUpButton, "Move to Previous Segment (Ctrl+Up)");
                    tt.SetToolTip(mDownButton, "Move to Next Segment (Ctrl+Down)");
                }
            }
            finally
            {
                // Resumes layout even when setup throws, balancing the SuspendLayout call.
                ResumeLayout();
            }
        }

        /// <summary>
        /// Subscribes to double-click before the table's Init runs, then docks the table to fill
        /// the outer splitter's lower panel.
        /// </summary>
        protected virtual void InitSuggestionsTable(SuggestionsDataGridView table)
        {
            table.CellDoubleClick += mSuggestions_CellDoubleClick;
            table.Init();
            // Fill docking overrides the designer's Location and Size for the grid.
            table.Dock = DockStyle.Fill;
            table.BorderStyle = BorderStyle.Fixed3D;
        }
        protected override void BuildContextMenu(System.Windows.Forms.ContextMenuStrip ms)
        {

        }

        /// <summary>
        /// Loads suggestions from a translation memory.
        /// </summary>
        public override void LoadSuggestions()
        {
            // Re-entrancy guard. Setting NewTranslation below can raise events that call back into
            // LoadSuggestions or the suggestion selection handler, and while Loading is positive
            // both return at once.
            if (Loading > 0)
                return;
            try
            {
                // Incremented inside the try block, so the finally block always balances it,
                // including on the early return below.
                Loading++;
                ITokenizedString original = Original;
                // Captured before the grid is loaded, so the auto-fill test compares against the
                // translation as it was on entry.
                ITokenizedString newTranslation = NewTranslation;
                if (original != null)
                {
                    IList<ITranslationSuggestion> suggestions;
                    // On a miss, suggestions is left null. If a translation memory exists, that
                    // null or empty list is still passed to the grid below instead of showing the
                    // note.
                    bool cached = Editor.TranslationCache.TryGetValue(original, out suggestions);
                    // On a cache miss or an empty list with no translation memory, only a note is
                    // shown and the method returns. The finally block still decrements Loading.
                    if (!cached || suggestions == null || suggestions.Count == 0)
                    {
                        if (Editor.TranslationMemory == null)
                        {
                            mSuggestions.SetEmptyNote("(no translation memory)");
                            return;
                        }
                    }
                    // The Rank test below reads the list's first item, while the text comes from
                    // grid row 0, so the grid must keep the list's order. Example: with
                    // AcceptFuzzyThreshold at 80, a top Rank of 85 auto-fills and a top Rank of 75
                    // does not.
                    mSuggestions.LoadSuggestions(suggestions);
                    // Auto-fill happens only when all of these hold: the suggestions came from the
                    // cache, at least one row loaded, the translation still equals the original
                    // (it is untouched), and the top suggestion's Rank meets AcceptFuzzyThreshold.
                    // Row 0 is taken as the best match.
                    if (cached
                        && mSuggestions.RowCount > 0
                        && original.Equals(newTranslation)
                        && suggestions[0].Rank >= AcceptFuzzyThreshold)
                    {

                        // If the cell's Tag is not an ITokenizedString, the as cast gives null and
                        // NewTranslation is set to null.
                        NewTranslation = mSuggestions["Translation", 0].Tag as ITokenizedString;
                    }
                }
                // Clears the modified flag so that loading or auto-filling a suggestion does not
                // count as a user edit.
                TargetSegmentEditor.Modified = 0;
            }
            finally
            {
                Loading--;
            }
        }
        /// <summary>
        /// Puts the suggestion at position i to the translation box. If append is true, it appends them, otherwise it overwrites the box.
        /// </summary>
        private void RetrieveSuggestion(int i, bool append)
        {
            // Indices at or beyond RowCount are ignored. Callers check for negative indices
            // themselves.
            if (i >= mSuggestions.RowCount) return;
            // A hard cast, unlike LoadSuggestions, so a row whose Translation Tag is not an
            // ITokenizedString throws here.
            ITokenizedString text = (ITokenizedString)mSuggestions["Translation", i].Tag;
            if (append)
            {
                // Append adds the suggestion after the current translation and keeps what is
                // already there.
                NewTranslation = NewTranslation.Append(text);
            }
            else
            {
                // Overwrite replaces the box and merges the original's tags into the suggestion
                // text, so the segment's tags are kept.
                NewTranslation = TokenizedString.MergeTags(Original, text);
            }
            // Returns focus to the target box so the user can keep typing after taking a
            // suggestion.
            TargetSegmentEditor.TextControl.BoxView.Focus();
            // Re-applies highlighting after the text has changed.
            Highlight();
        }

        /// <summary>
        /// Called twice per command: once with InUpdate to set Enabled, then again to run it.
        /// </summary>
        protected override bool OnEditRetrieveSuggestionCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = mSuggestions != null && mSuggestions.RowCount > 0;
                return true;
            }
            // The argument is a row of the suggestions (the Edit menu gives none: the selected
            // suggestion, else the first).
            int i = cc.Argument is int ? (int)cc.Argument : (mSuggestions.CurrentCell == null ? 0 : mSuggestions.CurrentCell.RowIndex);
            // Holding Ctrl appends the suggestion. Without it, the suggestion replaces the
            // translation.
            RetrieveSuggestion(i, (Control.ModifierKeys & Keys.Control) == Keys.Control);
            // Always reports the command as handled, including when RetrieveSuggestion ignored an
            // out-of-range row.
            return true;
        }

        private bool OnEditInsertTranslationMoveDownCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                // Move-down is enabled for any selection, while move-up needs exactly one selected
                // row, because only the single-row path moves.
                cc.Enabled = TargetSegmentTable.RowCount > 0 && TargetSegmentTable.SelectedRows.Count > 0;
                return true;
            }
            // A tag problem aborts the command before anything is accepted, so a segment with
            // broken tags is never confirmed.
            if (ReportTagProblem())
            {
                cc.Aborted = true;
                return true;
            }
            // With one selected row, the translation is accepted, uploaded and the selection moves
            // to the next segment. With several rows, each selected translation is uploaded and
            // marked Approved, and the selection does not move.
            if (TargetSegmentTable.SelectedRows.Count == 1)
            {
                // Accepting and uploading happen before MoveNext, while the accepted segment is
                // still selected.
                Editor.AcceptTranslation(InsertTranslation(true));
                UploadString();
                MoveNext();
                Highlight();
            }
            else
            {
                // Materialised once so that the upload and the status list work on the same set of
                // translations.
                var selectedTranslations = SelectedTranslations.ToList();
                UploadStrings(selectedTranslations, false);
                // Each translation's Rank is used as the key paired with the Approved status.
                var newState = selectedTranslations.Select(x => new KeyValuePair<int, SegmentStatus>(x.Rank, SegmentStatus.Approved));
                Editor.AcceptTranslation(newState);
            }
            return true;
        }

        /// <summary>
        /// Works like the single-row path of move-down, but moves the selection to the previous
        /// segment. It has no multi-row branch, which is why its update pass requires exactly one
        /// selected row.
        /// </summary>
        private bool OnEditInsertTranslationMoveUpCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = TargetSegmentTable.RowCount > 0 && TargetSegmentTable.SelectedRows.Count == 1;
                return true;
            }
            if (ReportTagProblem())
            {
                cc.Aborted = true;
                return true;
            }
            Editor.AcceptTranslation(InsertTranslation(true));
            UploadString();
            MovePrevious();
            Highlight();
            return true;
        }

        /// <summary>
        /// On this pane, Delete acts on the selected suggestions rather than on segments; the
        /// enable test checks only the suggestions grid.
        /// </summary>
        protected virtual bool OnEditDeleteCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                cc.Enabled = mSuggestions.SelectedRows.Count > 0;
                return true;
            }
            // Rows whose Tag is not an ITranslationSuggestion yield null entries here.
            var suggestions = mSuggestions.SelectedRows.Cast<DataGridViewRow>()
                .Select(r => r.Tag as ITranslationSuggestion);
            Editor.DeleteTranslations(suggestions);
            // Reloads so the list no longer shows the deleted suggestions.
            LoadSuggestions();
            return true;
        }

        /// <summary>
        /// Checks the command types in order and hands anything else to the base class. Each
        /// private handler serves both the update pass and the execute pass.
        /// </summary>
        public override bool OnCommand(CommandContext cc)
        {
            if (cc.Command is EditInsertTranslationMoveDownCommand)
            {
                return OnEditInsertTranslationMoveDownCommand(cc);
            }
            if (cc.Command is EditInsertTranslationMoveUpCommand)
            {
                return OnEditInsertTranslationMoveUpCommand(cc);
            }
            if (cc.Command is EditDeleteCommand)
            {
                return OnEditDeleteCommand(cc);
            }
            return base.OnCommand(cc);
        }

        private void mSuggestions_SelectionChanged(object sender, EventArgs e)
        {
            // Ignores selection changes caused by loading, so only a user's choice pulls a
            // suggestion into the box.
            if (Loading > 0 || mSuggestions.InLoad) return;
            if (mSuggestions.SelectedRows.Count < 1) return;
            // Only the first selected row is used, even when several are selected.
            int i = mSuggestions.SelectedRows[0].Index;
            if (i < 0 || i >= mSuggestions.RowCount) return;
            // Ctrl decides between appending and replacing here too, so Ctrl-clicking a row
            // appends its text.
            RetrieveSuggestion(i, (Control.ModifierKeys & Keys.Control) == Keys.Control);
        }

        private void mSuggestions_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A row index of -1 means the header was double-clicked, and it is ignored.
            if (e.RowIndex < 0 || e.RowIndex >= mSuggestions.RowCount) return;
            // A double-click also pulls the suggestion in, whatever the Loading state, unlike the
            // selection handler.
            RetrieveSuggestion(e.RowIndex, (Control.ModifierKeys & Keys.Control) == Keys.Control);
        }
    }
}
