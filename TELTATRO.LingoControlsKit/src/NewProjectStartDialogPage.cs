/*
 * Lays out, in code, the wizard's first page of a new project: a list of source paths with Add and
 * Remove buttons, and a box for one office XML file. OnControlClicked handles the three buttons by
 * editing the list or the box, then calls UpdateUI. Validation needs at least one source file, and
 * every file must lie in or under the folder of the first one. The list and the box take their
 * Name from AttributePrefix.
 */
namespace TELTATRO.LingoControlsKit
{
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Linq;
  using System.Windows.Forms;
  using TELTATRO.AppKit;
  using TELTATRO.CoreKit;
  using TELTATRO.LingoProjectKit;

  /// <summary>
  /// First page of the new project wizard: the source files to translate (attribute_SourceFiles)
  /// and an optional office XML file (attribute_OfficeMLFile).
  /// </summary>
  public class NewProjectStartDialogPage : Dialog
  {
    /// <summary>
    /// Items are full paths held as strings; OnValidateInput casts them back to string.
    /// </summary>
    readonly ListBox mSourceFiles = new ListBox { Name = AttributePrefix + "SourceFiles", Location = new Point(40, 40), Size = new Size(420, 160), HorizontalScrollbar = true };
    readonly Button mAdd = new Button { Text = "Add Files...", Location = new Point(470, 40), Width = 100 };
    readonly Button mRemove = new Button { Text = "Remove", Location = new Point(470, 72), Width = 100 };
    readonly TextBox mOfficeMLFile = new TextBox { Name = AttributePrefix + "OfficeMLFile", Location = new Point(40, 232), Width = 420 };
    readonly Button mBrowseOfficeML = new Button { Text = "Browse...", Location = new Point(470, 230), Width = 100 };

    public NewProjectStartDialogPage()
    {
      ClientSize = new Size(594, 300);
      Text = "Start";
      Controls.Add(new Label { Text = "Source files to translate:", Location = new Point(40, 20), AutoSize = true });
      Controls.Add(new Label { Text = "Office XML file (optional):", Location = new Point(40, 212), AutoSize = true });
      Controls.AddRange(new Control[] { mSourceFiles, mAdd, mRemove, mOfficeMLFile, mBrowseOfficeML });
    }

    protected override void OnDialogActivated(EventArgs e)
    {
      base.OnDialogActivated(e);
      // Set each time the page is shown, because the wizard shares one subheading among its pages.
      WizardDialog.WizardSubheading = "Choose the files to translate.";
    }

    protected override bool OnControlClicked(Control c)
    {
      if (c == mAdd)
      {
        using (OpenFileDialog fd = new OpenFileDialog { Multiselect = true, Title = "Add Source Files" })
        {
          // Paths already listed are skipped by exact string equality, so the same path in other
          // letter case is added again.
          if (fd.ShowDialog(this) == DialogResult.OK)
            foreach (string f in fd.FileNames.Where(f => !mSourceFiles.Items.Contains(f)))
              mSourceFiles.Items.Add(f);
        }
      }
      else if (c == mRemove)
      {
        // The selection is copied first, because removing items changes SelectedItems while it is
        // enumerated.
        foreach (object o in mSourceFiles.SelectedItems.Cast<object>().ToList())
          mSourceFiles.Items.Remove(o);
      }
      else if (c == mBrowseOfficeML)
      {
        using (OpenFileDialog fd = new OpenFileDialog { Filter = "XML files (*.xml)|*.xml", Title = "Office XML File" })
        {
          if (fd.ShowDialog(this) == DialogResult.OK)
            mOfficeMLFile.Text = fd.FileName;
        }
      }
      else
      {
        // Other controls go to the base and do not reach UpdateUI.
        return base.OnControlClicked(c);
      }
      // Runs after any of the three buttons, even when a file dialog was cancelled; true marks the
      // click handled.
      UpdateUI(c);
      return true;
    }

    protected override void OnValidateInput(CancelEventArgs e)
    {
      // Base validation runs first; the checks below can only add a cancel.
      base.OnValidateInput(e);
      if (mSourceFiles.Items.Count == 0)
      {
        UA.ReportWarning("Please add the files to translate.");
        e.Cancel = true;
        return;
      }
      // The first file's folder becomes the project's root; every other file must lie in it or below it.
      IUrl root = new Url((string)mSourceFiles.Items[0]).ToFolder();
      // For example, a first file C:\Docs\a.xml gives C:\Docs; C:\Docs\sub\b.xml passes and
      // C:\Other\c.xml is reported. The first file always passes, and only the first file outside
      // the folder is named.
      string outside = mSourceFiles.Items.Cast<string>().FirstOrDefault(f => !root.IsPrefixOf(new Url(f)));
      if (outside != null)
      {
        UA.ReportWarning(string.Format("{0} is neither in {1}, the folder of the first file, nor below it.", outside, root.ToFileSystemPath()));
        e.Cancel = true;
      }
    }
  }
}
