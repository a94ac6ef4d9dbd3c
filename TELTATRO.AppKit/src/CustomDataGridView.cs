using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TELTATRO.AppKit {
	/// <summary>
	/// A grid that answers the edit commands (through overridable handlers), can show a note
	/// while it has no rows, and can number its rows in the row headers.
	/// </summary>
	public class CustomDataGridView : DataGridView, IResponder {
		string mEmptyNote;
		protected int mInLoad;

		public CustomDataGridView() {
			RowIndexFormat = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center };
		}

		/// <summary>True while the grid is being filled by code.</summary>
		public bool InLoad {
			get { return mInLoad > 0; }
		}

		public bool DisplayRowIndeces { get; set; }
		public StringFormat RowIndexFormat { get; set; }
		public int RowIndexFormatRightMargin { get; set; }
		public Color BorderColor { get; set; }
		public bool AutoSelectOnRightClick { get; set; }
		public bool HandleClipboardCommands { get; set; }
		public bool SupportsFind { get; set; }
		public bool SupportsReplace { get; set; }
		public bool RemoveRowsOnDelete { get; set; }
		public bool RemoveSelectedRowsOnDelete { get; set; }
		// Settings the designer gives every grid; kept as given.
		public bool AutoCommitCheckBoxes { get; set; }
		public bool AutoPatchHeaderCellsWithNonBreakingSpaces { get; set; }
		public bool AutoSaveSettings { get; set; }
		public bool SaveColumnOrder { get; set; }
		public bool SaveUniqueColumnOrder { get; set; }
		public bool SyncXml { get; set; }
		public string SyncXmlChild { get; set; }
		public bool SyncXmlFromChildValues { get; set; }
		public string SyncXmlRoot { get; set; }
		public bool UpdateSelectedCheckBoxesInBulk { get; set; }
		public bool WithinInit { get; set; }
		public string ListValueColumn { get; set; }

		/// <summary>The cells that move together with a cell; a cell of a plain grid moves alone.</summary>
		public IEnumerable<DataGridViewCell> GroupedCellsForCell(DataGridViewCell cell) {
			return new DataGridViewCell[] { cell };
		}

		readonly HashSet<string> mSearchableColumns = new HashSet<string>();

		/// <summary>Whether Find looks in the column.</summary>
		public void SetSearchable(DataGridViewColumn column, bool searchable) {
			if (searchable)
				mSearchableColumns.Add(column.Name);
			else
				mSearchableColumns.Remove(column.Name);
		}

		/// <summary>A right-aligned column of whole numbers.</summary>
		public DataGridViewTextBoxColumn AddStandardIntColumn(string name, string headerText, bool readOnly = true) {
			var column = new DataGridViewTextBoxColumn { Name = name, HeaderText = headerText, ReadOnly = readOnly, ValueType = typeof(int), AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells };
			column.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
			Columns.Add(column);
			return column;
		}

		/// <summary>Adds a text column of that name and header whose width the user sets.</summary>
		public DataGridViewTextBoxColumn AddStandardTextColumn(string name, string header, bool readOnly) {
			var column = new DataGridViewTextBoxColumn { Name = name, HeaderText = header, ReadOnly = readOnly, AutoSizeMode = DataGridViewAutoSizeColumnMode.NotSet, Resizable = DataGridViewTriState.True };
			Columns.Add(column);
			return column;
		}

		/// <summary>Adds a blank last column that takes the spare width, so the others keep their sizes.</summary>
		public DataGridViewTextBoxColumn AddFillerColumn() {
			var column = new DataGridViewTextBoxColumn { Name = "Filler", HeaderText = "", ReadOnly = true, AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, Resizable = DataGridViewTriState.False };
			Columns.Add(column);
			return column;
		}

		/// <summary>The rows that hold a selected cell, each once, top to bottom.</summary>
		public IEnumerable<DataGridViewRow> SelectedCellRows {
			get {
				var rows = new SortedDictionary<int, DataGridViewRow>();
				foreach (DataGridViewCell cell in SelectedCells)
					rows[cell.RowIndex] = cell.OwningRow;
				return rows.Values;
			}
		}

		public bool HasEmptyNote {
			get { return mEmptyNote != null; }
		}

		public void SetEmptyNote(string note) {
			mEmptyNote = note;
			Invalidate();
		}

		public void ResetEmptyNote() {
			if (mEmptyNote == null)
				return;
			mEmptyNote = null;
			Invalidate();
		}

		/// <summary>A style set without font or colours takes the grid's, as the framework on Windows gives them.</summary>
		protected override void OnDefaultCellStyleChanged(EventArgs e) {
			DataGridViewCellStyle style = DefaultCellStyle;
			if (style.Font == null)
				style.Font = Font;
			if (style.ForeColor.IsEmpty)
				style.ForeColor = SystemColors.ControlText;
			if (style.BackColor.IsEmpty)
				style.BackColor = SystemColors.Window;
			if (style.SelectionForeColor.IsEmpty)
				style.SelectionForeColor = SystemColors.HighlightText;
			if (style.SelectionBackColor.IsEmpty)
				style.SelectionBackColor = SystemColors.Highlight;
			base.OnDefaultCellStyleChanged(e);
		}

		protected override void OnPaint(PaintEventArgs e) {
			base.OnPaint(e);
			if (mEmptyNote != null && RowCount == 0) {
				Rectangle r = DisplayRectangle;
				r.Y += ColumnHeadersVisible ? ColumnHeadersHeight : 0;
				TextRenderer.DrawText(e.Graphics, mEmptyNote, Font, r, SystemColors.GrayText, TextFormatFlags.HorizontalCenter | TextFormatFlags.Top);
			}
		}

		protected override void OnRowPostPaint(DataGridViewRowPostPaintEventArgs e) {
			base.OnRowPostPaint(e);
			if (!DisplayRowIndeces || !RowHeadersVisible)
				return;
			Rectangle r = new Rectangle(e.RowBounds.Left, e.RowBounds.Top, RowHeadersWidth - RowIndexFormatRightMargin - 4, e.RowBounds.Height);
			using (Brush b = new SolidBrush(RowHeadersDefaultCellStyle.ForeColor))
				e.Graphics.DrawString((e.RowIndex + 1).ToString(), Font, b, r, RowIndexFormat);
		}

		protected override void OnCellMouseDown(DataGridViewCellMouseEventArgs e) {
			if (AutoSelectOnRightClick && e.Button == MouseButtons.Right && e.RowIndex >= 0 && e.RowIndex < RowCount && !Rows[e.RowIndex].Selected) {
				ClearSelection();
				Rows[e.RowIndex].Selected = true;
				if (e.ColumnIndex >= 0)
					CurrentCell = this[e.ColumnIndex, e.RowIndex];
			}
			base.OnCellMouseDown(e);
		}

		public virtual bool OnCommand(CommandContext cc) {
			if (cc.Command is EditCopyCommand)
				return OnEditCopyCommand(cc);
			if (cc.Command is EditCutCommand)
				return OnEditCutCommand(cc);
			if (cc.Command is EditPasteCommand)
				return OnEditPasteCommand(cc);
			if (cc.Command is EditDeleteCommand)
				return OnEditDeleteCommand(cc);
			return false;
		}

		/// <summary>Copies the selected cells as text.</summary>
		protected virtual bool OnEditCopyCommand(CommandContext cc) {
			if (cc.InUpdate) {
				cc.Enabled = GetCellCount(DataGridViewElementStates.Selected) > 0;
				return true;
			}
			DataObject data = GetClipboardContent();
			if (data != null)
				Clipboard.SetDataObject(data);
			return true;
		}

		protected virtual bool OnEditCutCommand(CommandContext cc) {
			return false;
		}

		protected virtual bool OnEditPasteCommand(CommandContext cc) {
			return false;
		}

		protected virtual bool OnEditDeleteCommand(CommandContext cc) {
			return false;
		}

		public virtual IResponder GetNextResponder() {
			return CommandRouter.FindResponder(Parent);
		}

		public virtual IResponder GetFirstResponder() {
			return this;
		}
	}

	/// <summary>A row header cell that leaves the row number to the grid.</summary>
	public class CustomDataGridViewRowHeaderCell : DataGridViewRowHeaderCell {
	}

	/// <summary>A split container that keeps its splitter position under a registry name.</summary>
	public class CustomSplitContainer : SplitContainer {
		string mRegistryName;

		/// <summary>When set, the orientation follows the shape: side by side when wider than high.</summary>
		public bool AutoChangeLayout { get; set; }

		public string RegistryName {
			get { return mRegistryName; }
			set {
				mRegistryName = value;
				if (string.IsNullOrEmpty(value))
					return;
				try {
					object v = System.Windows.Forms.Application.UserAppDataRegistry.GetValue(value + "_SplitterDistance");
					int d;
					if (v != null && int.TryParse(v.ToString(), out d) && d > 0)
						SplitterDistance = d;
				} catch (Exception) {
					// A position that no longer fits is left as laid out.
				}
			}
		}

		public CustomSplitContainer() {
			SplitterMoved += (s, e) => SaveDistance();
		}

		/// <summary>Puts the splitter where it was saved under RegistryName, else at that share of the width (or height).</summary>
		public void LoadSettings(float ratio) {
			object v = null;
			try {
				if (!string.IsNullOrEmpty(mRegistryName))
					v = System.Windows.Forms.Application.UserAppDataRegistry.GetValue(mRegistryName + "_SplitterDistance");
			} catch (Exception) {
			}
			int d;
			if (v == null || !int.TryParse(v.ToString(), out d) || d <= 0)
				d = (int)((Orientation == Orientation.Vertical ? Width : Height) * ratio);
			try {
				if (d > 0)
					SplitterDistance = d;
			} catch (Exception) {
				// A position that does not fit is left as laid out.
			}
		}

		void SaveDistance() {
			if (!string.IsNullOrEmpty(mRegistryName) && Created) {
				try {
					System.Windows.Forms.Application.UserAppDataRegistry.SetValue(mRegistryName + "_SplitterDistance", SplitterDistance);
				} catch (Exception) {
				}
			}
		}

		protected override void OnSizeChanged(EventArgs e) {
			base.OnSizeChanged(e);
			if (AutoChangeLayout)
				Orientation = Width >= Height ? Orientation.Vertical : Orientation.Horizontal;
		}
	}

	public class CustomToolStrip : ToolStrip {
		public CustomToolStrip() {
			GripStyle = ToolStripGripStyle.Hidden;
			Renderer = new CustomToolStripProfessionalRenderer();
		}

		/// <summary>Brings the state of the strip's command items up to date.</summary>
		public void UpdateUI() {
			CommandRouter.UpdateUI(this);
		}
	}

	/// <summary>The professional renderer without the rounded border at the bottom of tool strips.</summary>
	public class CustomToolStripProfessionalRenderer : ToolStripProfessionalRenderer {
		public CustomToolStripProfessionalRenderer() {
			RoundedEdges = false;
			EnableRenderToolStripBackground = true;
		}

		/// <summary>Draws the border of a strip that is not a drop-down as well.</summary>
		public bool EnableRenderToolStripBorder { get; set; }
		public bool EnableRenderToolStripBackground { get; set; }

		public bool EnableRoundBorder {
			get { return RoundedEdges; }
			set { RoundedEdges = value; }
		}

		protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e) {
			if (e.ToolStrip is ToolStripDropDown || EnableRenderToolStripBorder)
				base.OnRenderToolStripBorder(e);
		}

		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e) {
			if (EnableRenderToolStripBackground)
				base.OnRenderToolStripBackground(e);
		}
	}

	public interface INumericUpDown {
		decimal Minimum { get; set; }
		decimal Maximum { get; set; }
	}

	/// <summary>
	/// A number box on a tool strip. The number typed (Enter, or leaving the box) is sent to the
	/// item's command as its argument.
	/// </summary>
	public class LabeledNumericUpDownToolStripHost : ToolStripControlHost, ICommandItemUpdater, INumericUpDown {
		bool mInUpdate;

		public LabeledNumericUpDownToolStripHost(string text) : base(new NumericUpDown()) {
			Text = text;
			AutoSize = false;
			Width = 60;
			NumericUpDown.KeyDown += (s, e) => {
				if (e.KeyCode == Keys.Enter) {
					e.SuppressKeyPress = true;
					Commit();
				}
			};
			NumericUpDown.ValueChanged += (s, e) => {
				if (!mInUpdate && !CommandRouter.Updating && !NumericUpDown.Focused)
					Commit();
			};
			NumericUpDown.Leave += (s, e) => Commit();
		}

		public NumericUpDown NumericUpDown {
			get { return (NumericUpDown)Control; }
		}

		public decimal Minimum {
			get { return NumericUpDown.Minimum; }
			set { NumericUpDown.Minimum = value; }
		}

		public decimal Maximum {
			get { return NumericUpDown.Maximum; }
			set { NumericUpDown.Maximum = value; }
		}

		decimal mSent = -1;

		public object Value {
			get { return NumericUpDown.Value; }
			set {
				decimal d;
				if (value == null || !decimal.TryParse(value.ToString(), out d))
					return;
				mInUpdate = true;
				try {
					NumericUpDown.Value = Math.Max(Minimum, Math.Min(Maximum, d));
					mSent = NumericUpDown.Value;
				} finally {
					mInUpdate = false;
				}
			}
		}

		void Commit() {
			CommandBinding binding = Tag as CommandBinding;
			if (binding == null || mInUpdate || NumericUpDown.Value == mSent)
				return;
			mSent = NumericUpDown.Value;
			CommandRouter.TryInvoke(binding.Responder, this, binding.Command, (int)NumericUpDown.Value);
		}

		public virtual void Update(CommandContext cc) {
			if (cc.Value != null)
				Value = cc.Value;
			Enabled = cc.Enabled;
		}
	}
}
