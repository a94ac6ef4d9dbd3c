/*
 * Runs the merge of a completed translation bundle inside a progress dialog. The constructor
 * builds the BundleMergerController straight away. Do gives it the dialog's ExecContext, runs
 * Process, then sets the status and logs which bundle was merged. LogDescription falls back to
 * generic text while Merger is null.
 */
namespace TELTATRO.LingoControlsKit
{
  using System.Windows.Forms;
  using TELTATRO;
  using TELTATRO.AppKit;
  using TELTATRO.CoreKit;
  using TELTATRO.LingoProjectKit;
  using TELTATRO.XliffKit;

  //---------------------------------------------------------------------------
  public class BundleMergerProgressDialog : GenerateDialog
  {
    protected override string ReportTitle { get { return "Merging Completed Bundle";} }
    public BundleMergerController Merger { get; protected set; }

    protected override string LogDescription
    {
      get
      {
        if (Merger == null)
        {
          return "Merged completed translation bundle";
        }

        return string.Format("Merged completed translation bundle {0}", Merger.CompletedBundle.ToUIString());
      }
    }

    public BundleMergerProgressDialog(LingoProject project, ITranslationMemoryController translationMemory, IUrl finishedBundle)
    {
      Project = project;
      Merger = new BundleMergerController(project, translationMemory, finishedBundle);
    }

    public override void Do()
    {
      // One ExecContext is assigned to both the dialog and the merger. It must be set before
      // Process so the merger's status and log output reach this dialog.
      Merger.ExecContext = ExecContext = new ExecContext(this);
      Merger.Process();

      ExecContext.SetStatus("Done.");
      ExecContext.LogStandard("Finished merging bundle: {0}", Merger.CompletedBundle.ToUIString());
    }
  }; // BundleMergerProgressDialog
} // TELTATRO.LingoControlsKit
