/*
 * A read-only, single-row-select grid with Term, Source and Context columns plus a filler column.
 * LoadTerms replaces all rows with one row per search pair. Each row keeps its
 * FindAndReplaceContext in the Source cell's Tag, so the pane can read the replacement back later.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using TELTATRO.CoreKit;
using TELTATRO.AppKit;

namespace TELTATRO.LingoControlsKit
{
	public class TermbaseDataGridView : CustomDataGridView
	{
		public TermbaseDataGridView()
			: base()
		{
			Init();
		}

		public void Init()
		{
			this.SuspendLayout();

			// Clearing first lets Init run more than once without duplicating columns.
			// TermbasePaneView calls it again after the constructor has already run it.
			this.Rows.Clear();
			this.Columns.Clear();
			

			this.AllowUserToAddRows = false;
			this.AllowUserToDeleteRows = false;
			this.AllowUserToOrderColumns = true;
			this.AllowUserToResizeColumns = true;
			this.AllowUserToResizeRows = false;
            this.BackgroundColor = Color.White;
            this.RowHeadersVisible = true;
            this.DisplayRowIndeces = true;
            this.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

            this.MultiSelect = false;

			DataGridViewTextBoxColumn term = AddStandardTextColumn("Term", "Term", true);
			DataGridViewTextBoxColumn source = AddStandardTextColumn("Source", "Source", true);
			DataGridViewTextBoxColumn context = AddStandardTextColumn("Context", "Context", true);

			AddFillerColumn();

			this.ResumeLayout();
		}

		public void LoadTerms(IEnumerable<KeyValuePair<FindAndReplaceContext, ITermbaseTerm>> result)
		{
			this.Rows.Clear();
			// A null result leaves the grid empty rather than throwing.
			if (result != null)
			{
				foreach (KeyValuePair<FindAndReplaceContext, ITermbaseTerm> pair in result)
				{
					int rowIndex = this.Rows.Add();
					DataGridViewRow row = this.Rows[rowIndex];
					row.Cells["Source"].Value = pair.Key.Phrase;
					// The pane's indexer reads this Tag to build the replaced text for the row.
					row.Cells["Source"].Tag = pair.Key;
					row.Cells["Term"].Value = pair.Value.Text;
					row.Cells["Context"].Value = pair.Value.Context;
				}
			}
		}

		protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
		{
			base.OnCellPainting(e);
		}
	}
}
