/*
 * Runs a dictionary synchronization on the dialog's background thread and shows its progress and
 * output. The caller sets DatabaseWrapper, which must be a LingoDictionaryDatabaseWrapper, and
 * RemoteDatabase, the remote URL; the two languages are used only in the log line.
 * OnDoBackgroundThreadTask calls Synchronize, which lends the dialog's ExecContext to the wrapper
 * for the run and then restores the wrapper's own. When the thread ends, the dialog closes with OK
 * if its Errors page is empty, and otherwise stays open.
 */
using System;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoTranslationDictionaryKit;
using TELTATRO.SqlServerCompactKit;

namespace TELTATRO.LingoEditorKit
{
  public partial class SyncProgressDialog : Dialog
  {
    public SyncProgressDialog()
    {
      InitializeComponent();
      EnableBackgroundThread = true;
    }

    string mLeftLanguage;
    string mRightLanguage;
    string mRemoteDatabase;
    IDatabaseWrapper mDatabaseWrapper;

    public IDatabaseWrapper DatabaseWrapper
    {
      get
      {
        return mDatabaseWrapper;
      }
      set
      {
        mDatabaseWrapper = value;
      }
    }

    public string RemoteDatabase
    {
      get
      {
        return mRemoteDatabase;
      }
      set
      {
        mRemoteDatabase = value;
      }
    }

    public string LeftLanguage
    {
      get
      {
        return mLeftLanguage;
      }
      set
      {
        mLeftLanguage = value;
      }
    }

    public string RightLanguage
    {
      get
      {
        return mRightLanguage;
      }
      set
      {
        mRightLanguage = value;
      }
    }

    #region Dialog overrides
    public override string CopyStatus2MessagesToLog
    {
      get
      {
        return "standard";
      }
    }
    public override string CopyStatusMessagesToLog
    {
      get
      {
        return "standard";
      }
    }

    public override Control StatusBox
    {
      get
      {
        return mStatusBox;
      }
    }

    public override Control StatusBox2
    {
      get
      {
        return mStatusBox2;
      }
    }

    public override IOutputControl OutputControl
    {
      get { return mOutputBox; }
    }
    public override ProgressBar ProgressBar
    {
      get { return mProgress; }
    }
    public override ProgressBar ProgressBar2
    {
      get { return mProgress2; }
    }
    #endregion

    /// <summary>
    /// The cancel button becomes a close button and both bars reset. An aborted run logs that and
    /// stays open. With no entries on the Errors page the dialog closes with OK; with any, it stays
    /// open so they can be read.
    /// </summary>
    protected override void OnBackgroundThreadFinished(EventArgs e)
    {
      MakeCancelButtonCloseButton();
      SetProgress(0, 0);
      SetProgress2(0, 0);

      if (Aborted)
      {
        Log("Output", "Aborted.");
        EnableCancelButton(true);
        return;
      }

      if (WarningCount == 0)
      {
        CloseDialog(DialogResult.OK);
      }
      else if (WarningCount > 0)
      {
        UA.Format("Database was syncronized but with a set of warnings, listed in the \"Errors\" section");
        UA.ReportException();
      }

    }

    /// <summary>
    /// Counts entries on the output box's Errors page, so every logged error counts as a warning.
    /// </summary>
    public int WarningCount
    {
      get
      {
        return mOutputBox.ErrorPage.EntryCount;
      }
    }

    #region Event Handlers
    protected override bool OnControlClicked(Control c)
    {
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

    #endregion

    protected override void OnDoBackgroundThreadTask(EventArgs e)
    {
      Synchronize();
    }

    #region Updates
    protected override void OnUpdateUI(Control c)
    {
      base.OnUpdateUI(c);
    }
    #endregion


    protected void Synchronize()
    {
      // The wrapper runs under the dialog's context only for this call; finally puts the earlier
      // one back even when synchronizing throws.
      ExecContext previousContext = DatabaseWrapper.ExecContext;
      try
      {
        DatabaseWrapper.ExecContext = ExecContext;
        SynchronizeWithRemote();
      }
      finally
      {
        DatabaseWrapper.ExecContext = previousContext;
      }
    }

    /// <summary>
    /// Opens the remote dictionary and brings its new words and its changes into this one.
    /// </summary>
    protected void SynchronizeWithRemote()
    {
      ExecContext.LogStandard("Synchronizing the {0}-{1} dictionary with {2}", LeftLanguage, RightLanguage, RemoteDatabase);
      // The using block disposes the remote wrapper even when the check below throws.
      using (DictionaryDatabaseWrapper remote = DictionaryDatabaseWrapper.Create(new Url(RemoteDatabase)))
      {
        ISimpleSyncable other = remote as ISimpleSyncable;
        if (other == null)
          throw new ApplicationException(string.Format("{0} is not a dictionary that can be synchronized.", RemoteDatabase));
        // Throws if DatabaseWrapper is not a LingoDictionaryDatabaseWrapper.
        remote.Connect();
        ((LingoDictionaryDatabaseWrapper)DatabaseWrapper).Synchronize(other);
      }
    }
  }
}
