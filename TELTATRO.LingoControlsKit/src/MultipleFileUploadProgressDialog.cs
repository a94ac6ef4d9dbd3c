/*
 * Uploads translations to a translation memory from a progress dialog. The constructors store the
 * project, the memory and an optional file list. Do builds a SelectionUploadController from them,
 * hands it the dialog's ExecContext, runs it and logs the uploaded count. ResultSummary and
 * LogDescription turn that state into text, and the remaining overrides only forward to the base
 * class.
 */
namespace TELTATRO.LingoControlsKit
{
  using System;
  using System.Collections.Generic;
  using System.Windows.Forms;
  using TELTATRO;
  using TELTATRO.AppKit;
  using TELTATRO.CoreKit;
  using TELTATRO.LingoProjectKit;
  using TELTATRO.XliffKit;

  //---------------------------------------------------------------------------
  public class MultipleFileUploadProgressDialog : GenerateDialog
  {
    /// <summary>
    /// Controller is assigned only in Do, so this stays empty until an upload has run; afterwards
    /// it reports the count from the latest run.
    /// </summary>
    public string ResultSummary
    {
      get
      {
        if (Controller == null)
        {
          return string.Empty;
        }
        return string.Format ("Uploaded {0} translations to the translation memory", Controller.UploadedTranslations);
      }
    }

    protected SelectionUploadController Controller { get; set; }
    protected IEnumerable<IUrl> FilesToUpload { get; set; }

    protected override string ReportTitle { get { return "TM Upload"; } }
    protected override string LogDescription
    {
      get
      {
        if (TranslationMemory == null)
        {
          return "Applied translation memory to the project";
        }
        return string.Format("Applied the {0} translation memory to the project", TranslationMemory.ConnectionUrl.ToString());
      }
    }
    /// <summary>
    /// The file list is left null here and is passed unchanged to SelectionUploadController in Do.
    /// </summary>
    public MultipleFileUploadProgressDialog(LingoProject p, ITranslationMemoryController tm) : this(p, tm, null) { }
    public MultipleFileUploadProgressDialog(LingoProject p, ITranslationMemoryController tm, IEnumerable<IUrl> files)
    {
      Project = p;
      TranslationMemory = tm;
      FilesToUpload = files;
    }

    //---------------------------------------------------------------------
    protected override void
    OnBackgroundThreadFinished(EventArgs e)
    {
      base.OnBackgroundThreadFinished(e);

    }

    protected override bool
    OnControlClicked(Control c)
    {
      return base.OnControlClicked(c);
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
    OnUpdateUI(Control c)
    {
      base.OnUpdateUI(c);
    }

    public override void Do()
    {
      // A new controller is built on each call to Do, so counts never carry over between runs.
      Controller = new SelectionUploadController(Project, TranslationMemory, FilesToUpload);
      // Set before Process so the controller reports progress and log lines through this dialog.
      Controller.ExecContext = ExecContext;
      Controller.Process();

      ExecContext.SetStatus("Done.");
      ExecContext.LogStandard("Uploaded {0} translations to {1}.", Controller.UploadedTranslations, TranslationMemory.ConnectionUrl);
    } // Do
  }; // MultipleFileUploadProgressDialog
} // TELTATRO.LingoControlsKit
