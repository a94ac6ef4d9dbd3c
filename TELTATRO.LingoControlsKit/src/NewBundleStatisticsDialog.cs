/*
 * Shows segment and word counts per match category in a grid, read from the project's report XML.
 * The constructor fills Categories, the label for each StatisticsRow. Activation creates a
 * BundleStatisticsDataGridView bound to this dialog and puts it where the designer's placeholder
 * panel sits. LoadData fills a grid in one of two ways: from the report's summary table when
 * FilesForStatistics is null, or by summing the per-file tables that match the listed files.
 */
namespace TELTATRO.LingoControlsKit
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Xml;
  using System.Text.RegularExpressions;
  using System.Windows.Forms;
  using System.Linq;
  using TELTATRO;
  using TELTATRO.AppKit;
  using TELTATRO.CoreKit;
  using TELTATRO.XmlKit;
  using TELTATRO.XliffKit;
  using TELTATRO.LingoProjectKit;

  public class NewBundleStatisticsDialog: Dialog
  {
    private IContainer components;
    BundleStatisticsDataGridView StatisticsTable { get; set; }
    private Panel mPlaceholderPanel;
    private Button mClose;
    protected LingoProject Project { get; set; }
    public IEnumerable<IUrl> FilesForStatistics { get; set; }

    /// <summary>
    /// LoadData reads labels with the indexer, so each category found in the report needs an entry
    /// here; a missing key throws KeyNotFoundException.
    /// </summary>
    protected IDictionary<StatisticsRow, string> Categories { get; set; }

    private void InitCategories()
    {
      Categories = new Dictionary<StatisticsRow,string>();
      Categories[StatisticsRow.duplicates] = "Duplicates";
      Categories[StatisticsRow.is_translated] = "Translated";
      Categories[StatisticsRow.is_100] = "Exact Match";
      Categories[StatisticsRow.is_95_99] = "95% - 99%";
      Categories[StatisticsRow.is_85_94] = "85% - 94%";
      Categories[StatisticsRow.is_75_84] = "75% - 84%";
      Categories[StatisticsRow.is_50_74] = "50% - 74%";
      Categories[StatisticsRow.is_0_49] = "No Match";
      Categories[StatisticsRow.total] = "Total";
    }

    //---------------------------------------------------------------------
    public NewBundleStatisticsDialog(LingoProject p)
    {
      InitializeComponent();
      InitCategories();
      Project = p;
    }

    //---------------------------------------------------------------------
    protected override void
    OnDialogActivated(EventArgs e)
    {
      base.OnDialogActivated(e);
      GetSummaryNode();
      // The grid is built on activation, after the constructor has set Project, and is handed to
      // ReplaceControl together with the placeholder panel that holds the designer layout.
      StatisticsTable = new BundleStatisticsDataGridView(this);
      ReplaceControl(mPlaceholderPanel, StatisticsTable);
    }

    /// <summary>
    /// Prefers the element with id "summary" and returns its tbody. Without one, it falls back to
    /// the tbody of the first table in the body by absolute XPath, which yields null when the
    /// report has no such table.
    /// </summary>
    private XmlNode GetSummaryNode()
    {
      var summary = XmlNodeWrapper.LookupDecendantWithId(Project.Report.DocumentElement, "summary");
      if (summary == null)
      {
          summary = Project.Report.DocumentElement.SelectSingleNode("/html[1]/body[1]/table[1]/tbody[1]");
      }
      else
      {
          summary = XmlNodeWrapper.LookupDecendant(summary, "tbody");
      }
      return summary;
    }

    protected override void
    OnDialogInit(EventArgs e)
    {
      base.OnDialogInit(e);
    }

    protected override void
    OnDialogVisible(EventArgs e)
    {
      base.OnDialogVisible(e);
    }

    protected override void
    OnSelectedIndexChanged(Control c)
    {
      base.OnSelectedIndexChanged(c);
    }

    protected override void
    OnUpdateUI(Control c)
    {
      base.OnUpdateUI(c);
    }

    protected override void
    OnValidateInput(CancelEventArgs e)
    {
      base.OnValidateInput(e);
    }


    protected override void
    OnAcceptInput(EventArgs e)
    {
      base.OnAcceptInput(e);
    }

    

    public void LoadData(CustomDataGridView grid)
    {
      // With no file list, the whole-project summary table is copied as it stands.
      if (FilesForStatistics == null)
      {
        var statistics = GetSummaryNode();
        foreach (XmlNode stat in XmlNodeWrapper.LookupDecendants(statistics, "tr"))
        {
            // Each tr becomes one grid row in document order: td[1] holds segments and td[2]
            // words, copied as text. The row Tag keeps the category for code that reads the row
            // later.
            var row = grid.Rows.Add();
            // Rows whose id attribute is missing or is not a StatisticsRow name get the unknown
            // category.
            var category = XmlNodeWrapper.GetAttributeEnum<StatisticsRow>(stat, "id", StatisticsRow.unknown);
            var segs = stat.SelectSingleNode("td[1]");
            var wrds = stat.SelectSingleNode("td[2]");

            grid["Segments", row].Value = segs.InnerText;
            grid["Words", row].Value = wrds.InnerText;
            grid["Category", row].Value = Categories[category];
            grid.Rows[row].Tag = category;
        }
        return;
      }
      // Each file is matched to the div found by its TorbeTra:originalUrl attribute, with
      // Project.BaseUrl and the file url as lookup arguments; files with no such div drop out. The
      // tr rows carrying an id across all matched divs are grouped by category and summed, with
      // non-numeric cells counting as 0. Example: is_100 rows of 3 segments/20 words and 5/40 from
      // two files give one row of 8/60.
      var resultsByRow =
      from u in FilesForStatistics
      let x = new {url = u, node = XmlNodeWrapper.LookupDescendantWithAttribute(Project.Report.DocumentElement, "div", "TorbeTra:originalUrl", Project.BaseUrl, u)}
      where x.node != null
      let stats = XmlNodeWrapper.LookupDescendantsWithAttribute(x.node, "tr", "id", null)
      from st in stats.Cast<XmlNode>()
      let cat = XmlNodeWrapper.GetAttributeEnum<StatisticsRow>(st, "id", StatisticsRow.unknown)
      group st by cat into rowgroup
      let seg = rowgroup.Sum(x => Value.GetIntValue(x.SelectSingleNode("td[1]").InnerText, 0))
      let word = rowgroup.Sum(x => Value.GetIntValue(x.SelectSingleNode("td[2]").InnerText, 0))
      select new {Category = rowgroup.Key, SegmentCount = seg, WordCount = word};
      foreach (var row in resultsByRow)
      {
        var rowIndex = grid.Rows.Add();
        if (row.Category == StatisticsRow.total)
        {
          grid["Segments", rowIndex].Value = row.SegmentCount;
          grid["Words", rowIndex].Value = row.WordCount;
        }
        else
        {
          grid["Segments", rowIndex].Value = row.SegmentCount;
          grid["Words", rowIndex].Value = row.WordCount;
        }
        // Here counts are written as integers, whereas the summary branch writes the cell text.
        grid["Category", rowIndex].Value = Categories[row.Category];
        grid.Rows[rowIndex].Tag = row.Category;
      }
    } // LoadData

#region C#Forge - Auto-Generated Code
//-----------------------------------------------------------------------------
    // Clean up any resources being used.
    protected override void Dispose( bool disposing )
    {
      // Owned components are released only on an explicit dispose; the base class is disposed in
      // both cases.
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code
    // Required method for Designer support - do not modify
    // the contents of this method with the code editor.
    //-------------------------------------------------------------------------
    private void InitializeComponent()
    {
      this.mPlaceholderPanel = new System.Windows.Forms.Panel();
      this.mClose = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // mPlaceholderPanel
      this.mPlaceholderPanel.AccessibleDescription = "s";
      this.mPlaceholderPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
      this.mPlaceholderPanel.Location = new System.Drawing.Point(13, 13);
      this.mPlaceholderPanel.Name = "mPlaceholderPanel";
      this.mPlaceholderPanel.Size = new System.Drawing.Size(359, 233);
      this.mPlaceholderPanel.TabIndex = 0;
      // mClose
      this.mClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.mClose.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.mClose.Location = new System.Drawing.Point(297, 252);
      this.mClose.Name = "mClose";
      this.mClose.Size = new System.Drawing.Size(75, 23);
      this.mClose.TabIndex = 1;
      this.mClose.Text = "Close";
      this.mClose.UseVisualStyleBackColor = true;
      // NewBundleStatisticsDialog
      this.AcceptButton = this.mClose;
      this.CancelButton = this.mClose;
      this.ClientSize = new System.Drawing.Size(384, 287);
      this.Controls.Add(this.mClose);
      this.Controls.Add(this.mPlaceholderPanel);
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(400, 325);
      this.Name = "NewBundleStatisticsDialog";
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
      this.Tag = "j";
      this.Text = "Statistics for the new bundle";
      this.ResumeLayout(false);
    }
    #endregion
//-----------------------------------------------------------------------------
#endregion
  }; // NewBundleStatisticsDialog
}; // TELTATRO.LingoControlsKit
