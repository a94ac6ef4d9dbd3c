/*
 * Builds a fill-docked, word-wrapping grid with category, segment and word columns, then hands
 * itself to the owning NewBundleStatisticsDialog so the dialog can fill the rows. The constructor
 * stores the dialog before Init runs because Init finishes by calling the dialog's LoadData on
 * this grid, after the columns exist.
 */
using System;
using System.Windows.Forms;

using TELTATRO.AppKit;

namespace TELTATRO.LingoControlsKit
{
	public class BundleStatisticsDataGridView : CustomDataGridView
	{
		protected NewBundleStatisticsDialog OwnerDialog { get; set; }

		public BundleStatisticsDataGridView(NewBundleStatisticsDialog owner)
		{
			this.OwnerDialog = owner;
			Init();
		}

		private void Init()
		{
			this.Dock = DockStyle.Fill;
			this.Visible = true;

			this.AllowUserToAddRows = false;
			this.AllowUserToDeleteRows = false;
			this.AllowUserToOrderColumns = true;
			this.AllowUserToResizeColumns = true;
			this.AllowUserToResizeRows = true;

			DataGridViewCellStyle cs = new DataGridViewCellStyle();
			cs.WrapMode = DataGridViewTriState.True;
			this.DefaultCellStyle = cs;

			LoadColumns();
			// LoadData runs inside the constructor, so the grid already holds its rows when the
			// caller receives it.
			OwnerDialog.LoadData(this);
		}

		private void LoadColumns()
		{
			DataGridViewTextBoxColumn category = AddStandardTextColumn("Category", "Category", true);
			category.SortMode = DataGridViewColumnSortMode.Programmatic;

			DataGridViewTextBoxColumn segments = AddStandardIntColumn("Segments", "# Segments", true);
			segments.SortMode = DataGridViewColumnSortMode.Programmatic;

			DataGridViewTextBoxColumn words = AddStandardIntColumn("Words", "# Words", true);
			words.SortMode = DataGridViewColumnSortMode.Programmatic;

			AddFillerColumn();
		}

		private decimal UpdateEstimates()
		{
			decimal estimate = 0.0M;
			
			foreach (DataGridViewRow r in this.Rows)
			{
				// Row index 8 is left out of the sum and receives the total instead. For example,
				// rows with 100 words at 0.10 and 50 words with an empty Cost give 10.00, because
				// a null cost counts as zero.
				if (r.Index != 8)
				{
					int words = (int)r.Cells["Words"].Value;
					decimal cost = (decimal?)r.Cells["Cost"].Value ?? 0.0M;
					estimate += (cost * words);
				}
			}
			this["Cost", 8].Value = estimate;

			return estimate;
		}
	}
}
