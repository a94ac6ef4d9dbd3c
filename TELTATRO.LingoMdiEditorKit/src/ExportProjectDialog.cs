/*
 * Collects a destination folder and name for exporting a translated LingoProject, checks them, and
 * runs the export. On activation it fills the source and name boxes from the first target project
 * file and picks a name not yet in use; Browse resets the folder and name the same way.
 * ExportDestination is rebuilt from the two text boxes on every read, so OnUpdateUI and validation
 * always see the current entries. Accepting runs every check and then the export itself inside
 * OnValidateInput, and cancels closing if any step fails, first trying to delete whatever was left
 * at the destination.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.AppKit.Controls;
using TELTATRO.ControlsKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoProjectKit;
using TELTATRO.LingoControlsKit;

namespace TELTATRO.LingoMdiEditorKit
{
  public class ExportProjectDialog : Dialog
  {
    public LingoProject Project
    {
      get; set;
    }

    /// <summary>
    /// Caches the first entry of Project.TargetProjectFiles on first read. With no target files it
    /// stays null and the list is enumerated again on each read.
    /// </summary>
    protected IUrl mMainProjectFile;
    IUrl MainProjectFile
    {
      get
      {
        if(mMainProjectFile != null) return mMainProjectFile;
	var enumerator = Project.TargetProjectFiles.GetEnumerator();
	if(enumerator.MoveNext()) mMainProjectFile = enumerator.Current;

	return mMainProjectFile;
      }
    }

    protected IUrl mDestination;
    /// <summary>
    /// Joins the folder box and the name box into one Url. Folder-based projects, and an empty
    /// name, use it as is; otherwise it is passed through ToExtension with the main project file's
    /// extension. mDestination is overwritten on each read, so it only holds the last value built.
    /// </summary>
    IUrl ExportDestination
    {
      get
      {
        string folder_name = GetControlString(mTarget);
        string name = GetControlString(mName);
	var destination = new Url(folder_name, name);
	  
	if(Project.RequiresFolderOnExport || string.IsNullOrEmpty(name)) mDestination  = destination;
	else                                                             mDestination  = destination.ToExtension(MainProjectFile.Extension);

	return mDestination;
      }
    }
    public ExportProjectDialog()
    {
      InitializeComponent();
      SetControlProperty(mTarget, "savevalue", true);

      HelpSystemCSHID = "Export_Translated_Project_Dialog";
    }

    protected override bool OnControlClicked(Control c)
    {
      if(c == mBrowse)
      { 
	// When a folder is chosen, the folder box is set, the name box gets a name that is unused in
	// that folder, and OnUpdateUI refreshes the Export button. The click counts as handled even if
	// the picker is cancelled.
	IUrl folder = SelectFolder(this, "Select a folder for the translated project");
        if(folder != null)
	{ 
	  SetControl(mTarget, folder.ToFileSystemPath());
	  GenerateAndSetUniqueFile(mName, mTarget, folder);
          OnUpdateUI(mTarget);
        }

	return true;
      }

      return base.OnControlClicked(c);
    }

    protected override void OnDialogActivated(EventArgs e)
    {
      // Only the first target file is used, because the loop breaks after one pass; with none,
      // both boxes keep their current text.
      foreach(IUrl url in Project.TargetProjectFiles)
      { 
        SetControl(mSource, url.ToUIString());
	SetControl(mName, url.GetFileName());
        break;
      }

      Url destination = new Url(GetControlString(mTarget));
      // Folder-based projects get a unique folder name, shown without its extension in the name
      // box; other projects get a unique file name carrying the main file's extension.
      if(Project.RequiresFolderOnExport)
      {
	IUrl folder = GenerateAndSetUniqueFolder(mName, destination, string.Empty);
	SetControl(mName, folder.NameWithoutExtension);
      } 
      else
      {
        GenerateAndSetUniqueFile(mName, mTarget, null, destination, MainProjectFile.Extension);
      }

      base.OnDialogActivated(e);
    }

    protected override void OnDialogInit(EventArgs e)
    {
      base.OnDialogInit(e);
    }

    protected override void OnDialogVisible(EventArgs e)
    {
        base.OnDialogVisible(e);
    }

    protected override void OnSelectedIndexChanged(Control c)
    {
      base.OnSelectedIndexChanged(c);
    }

    protected override void OnUpdateUI(Control c)
    { 
      // Export is enabled only when the folder box is non-empty and nothing exists yet at the
      // combined destination.
      bool btn_state = !string.IsNullOrEmpty(GetControlString(mTarget)) && !AlreadyExists(ExportDestination);
      mOK.Enabled = btn_state;
      // The warning appears only when a clash is the cause, not when the folder or name box is
      // empty.
      mDuplicateWarning.Visible = !btn_state && 
                                  !string.IsNullOrEmpty(GetControlString(mTarget)) && 
                                  !string.IsNullOrEmpty(GetControlString(mName)) && 
                                  AlreadyExists(ExportDestination);

      base.OnUpdateUI(c);
    }

    protected override void OnValidateInput(CancelEventArgs e)
    {
      // In preview mode all checks and the export are skipped.
      if(!PreviewMode)
      { 
        if(!ValidateNonEmpty(mTarget, "Exported project folder")) { e.Cancel = true; return; }
        if(!ValidatePath(mTarget, "Exported project folder", false)) { e.Cancel = true; return; }
	
	// Matches a leading drive prefix, case-insensitively; for example "q:\out" yields "q:\", and
	// the folder is rejected if that volume's root directory does not exist.
	System.Text.RegularExpressions.Regex rxVolume = new System.Text.RegularExpressions.Regex(@"^([a-z]:\\)",
	                                                                                          RegexOptions.IgnoreCase);
	var match = rxVolume.Match(GetControlString(mTarget));
        if(match.Success == true) 
	{ 
	  var volumePart = new Url(match.Value);
          if(volumePart.DoesDirectoryExist() == false) 
	  {
	    UA.Format("The volume {0} is not available. Please enter another folder path.", match.Value);
	    UA.ReportException();
            ShowValidationError(mTarget);
	    e.Cancel = true;
            return; 
	  }
	}

        if(!ValidateAbsolutePath(mTarget, "Exported project folder", false)) { e.Cancel = true; return; }
        if(!ValidateNonEmpty(mName, "Exported project name")) { e.Cancel = true; return; }
        if(!ValidateFileName(mName, "Exported project name", false)) { e.Cancel = true; return; }

        // Existence is checked again here because accepting does not depend on the button state
        // alone.
        if(AlreadyExists(ExportDestination))
        { 
          UA.Format("The destination \"{0}\" already exists.  Please enter another.", ExportDestination.ToFileSystemPath());
          UA.ReportException();
	  ShowValidationError(mName);
          e.Cancel = true;
          return;
        }

        if(ExportDestination.IsLocalFile == false)
        { 
          UA.Format("The folder \"{0}\" is not valid.  Please enter another.", ExportDestination.ToFileSystemPath());
          UA.ReportException();
	  ShowValidationError(mTarget);
          e.Cancel = true;
          return;
        }

        // A failed or aborted export keeps the dialog open; if anything now exists at the
        // destination it is deleted as a folder or a file, and a failure is reported.
        if(!Export(ExportDestination))
        {
          if(FileSystem.Shared.DoesExist(ExportDestination))
          {
            if(FileSystem.Shared.IsFolder(ExportDestination)) FileSystem.Shared.TryDeleteFolder(ExportDestination);
	    else                                              FileSystem.Shared.TryDeleteFile(ExportDestination);
            UA.ReportException(string.Format("Unable to export {0}", ExportDestination.Name));
          }

          e.Cancel = true;
          return;
        }
      }

      base.OnValidateInput(e);
    }

    /// <summary>
    /// True when either a directory or a file exists at the Url.
    /// </summary>
    bool AlreadyExists(IUrl u)
    {
      return u.DoesDirectoryExist() || u.DoesFileExist();
    }

    /// <summary>
    /// Returns false only when LackingOffice or LackingFrame stops it, or when the progress dialog
    /// is aborted or cancelled. Once the export succeeds it returns true, even if opening the
    /// result fails. The trial warning does not stop the export.
    /// </summary>
    protected bool Export(IUrl url)
    {
      if(this.LackingOffice(url))
      {
	return false;
      }

      if(this.LackingFrame(url))
      { 
	return false;
      }

      if(GlobalVariables.InTrial)
      {
        UA.ReportWarning("Lingo is in trial mode, so your content will be scrambled after export.", "Trial Mode");
      }

      ExportProjectController controller = new ExportProjectController(Project, url);

      using(var progress = new ThreadProgressDialog())
      { 
        progress.Controller = controller;
        var result = progress.Run(this);

        if(progress.Aborted || progress.UserAborted || 
           result == DialogResult.Cancel)
        { 
          return false;
        }
      } 

      // With no export application ID, the user is offered the destination itself to open through
      // the file system.
      if(string.IsNullOrEmpty(Project.ExportApplicationID))
      {
	UA.Format("Project was successfully exported to {0}." + 
	          Environment.NewLine + "Do you want to open it?", url.ToUIString());

        bool openOutputUrl = UA.ConfirmYesNo();
        if(openOutputUrl) 
        { 
	  if(!FileSystem.Shared.TrySendFile(url))
          { 
            UA.Format("Unable to open the folder {0}", url.ToFileSystemPath());
            UA.ReportException();
          }
        }

        return true;
      }

      // Otherwise the controller's TargetFile is the file offered for opening in the named
      // application.
      IUrl output = controller.TargetFile;
      UA.Format("Project {0} was successfully exported." + Environment.NewLine + "Do you want to open it?", 
                output.Name);

      bool open = UA.ConfirmYesNo();
      if(open)
      { 
        // InvalidOperationException and Win32Exception are ignored; any other exception is
        // reported with its message.
        try
        { 
          IUrl app_path = TELTATRO.CoreKit.Registry.GetTorbeTraApplicationPath(Project.ExportApplicationName);
          // A null path, or a non-empty path whose file is missing, is reported and ends the
          // method. An empty non-null path goes on to the launch.
          if(app_path == null || (app_path.IsEmpty == false && app_path.DoesFileExist() == false)) 
	  { 
	    UA.ReportException(string.Format("{0} could not be found on your computer, so the exported file could not be opened.", Project.ExportApplicationName));
	    return true;
	  }

          UA.OpenRemoteFileWithFreshApp(Project.ExportApplicationID, app_path, output);

          // After a launch the root dialog is closed with OK.
          RootDialog.CloseDialog(System.Windows.Forms.DialogResult.OK);
        }
        catch(InvalidOperationException) { /* ignore */ }
        catch(System.ComponentModel.Win32Exception) { /* ignore */ }
        catch(Exception e) 
        { 
          UA.Format("Failed to open the exported file: {0}", e.Message);
          UA.ReportException();
        }
      }

      return true;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private IContainer components = null;
    private Button mCancel;
    private Button mOK;
    private Label label6;
    private TextBox mSource;
    private Button mBrowse;
    private Label label2;
    private TextBox mTarget;
    private TextBox mName;
    private Label label1;
    private Label mDuplicateWarning;

    void InitializeComponent()
    {
      this.mCancel = new System.Windows.Forms.Button();
      this.mOK = new System.Windows.Forms.Button();
      this.label6 = new System.Windows.Forms.Label();
      this.mSource = new System.Windows.Forms.TextBox();
      this.mBrowse = new System.Windows.Forms.Button();
      this.label2 = new System.Windows.Forms.Label();
      this.mTarget = new System.Windows.Forms.TextBox();
      this.mName = new System.Windows.Forms.TextBox();
      this.label1 = new System.Windows.Forms.Label();
      this.mDuplicateWarning = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // mCancel
      // 
      this.mCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.mCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.mCancel.Location = new System.Drawing.Point(313, 218);
      this.mCancel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 1);
      this.mCancel.Name = "mCancel";
      this.mCancel.Size = new System.Drawing.Size(79, 23);
      this.mCancel.TabIndex = 8;
      this.mCancel.Text = "Cancel";
      // 
      // mOK
      // 
      this.mOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.mOK.Location = new System.Drawing.Point(231, 218);
      this.mOK.Name = "mOK";
      this.mOK.Size = new System.Drawing.Size(75, 23);
      this.mOK.TabIndex = 7;
      this.mOK.Text = "Export";
      // 
      // label6
      // 
      this.label6.AutoSize = true;
      this.label6.Location = new System.Drawing.Point(5, 12);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(88, 13);
      this.label6.TabIndex = 0;
      this.label6.Text = "Project to Export:";
      // 
      // mSource
      // 
      this.mSource.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.mSource.Location = new System.Drawing.Point(8, 28);
      this.mSource.Name = "mSource";
      this.mSource.ReadOnly = true;
      this.mSource.Size = new System.Drawing.Size(384, 20);
      this.mSource.TabIndex = 1;
      // 
      // mBrowse
      // 
      this.mBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.mBrowse.Location = new System.Drawing.Point(287, 177);
      this.mBrowse.Margin = new System.Windows.Forms.Padding(3, 3, 3, 1);
      this.mBrowse.Name = "mBrowse";
      this.mBrowse.Size = new System.Drawing.Size(105, 20);
      this.mBrowse.TabIndex = 6;
      this.mBrowse.Text = "Browse...";
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(5, 135);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(95, 13);
      this.label2.TabIndex = 4;
      this.label2.Text = "Destination Folder:";
      // 
      // mTarget
      // 
      this.mTarget.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.mTarget.Location = new System.Drawing.Point(8, 151);
      this.mTarget.Name = "mTarget";
      this.mTarget.Size = new System.Drawing.Size(384, 20);
      this.mTarget.TabIndex = 5;
      // 
      // mName
      // 
      this.mName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.mName.Location = new System.Drawing.Point(8, 85);
      this.mName.Name = "mName";
      this.mName.Size = new System.Drawing.Size(384, 20);
      this.mName.TabIndex = 3;
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(5, 68);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(108, 13);
      this.label1.TabIndex = 2;
      this.label1.Text = "Destination Filename:";
      // 
      // mDuplicateWarning
      // 
      this.mDuplicateWarning.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.mDuplicateWarning.AutoSize = true;
      this.mDuplicateWarning.Location = new System.Drawing.Point(5, 223);
      this.mDuplicateWarning.Name = "mDuplicateWarning";
      this.mDuplicateWarning.Size = new System.Drawing.Size(103, 13);
      this.mDuplicateWarning.TabIndex = 9;
      this.mDuplicateWarning.Text = "Name already in use";
      this.mDuplicateWarning.Visible = false;
      // 
      // ExportProjectDialog
      // 
      this.AcceptButton = this.mOK;
      this.CancelButton = this.mCancel;
      this.ClientSize = new System.Drawing.Size(404, 251);
      this.Controls.Add(this.mDuplicateWarning);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.mName);
      this.Controls.Add(this.mTarget);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.mBrowse);
      this.Controls.Add(this.mSource);
      this.Controls.Add(this.label6);
      this.Controls.Add(this.mOK);
      this.Controls.Add(this.mCancel);
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(420, 289);
      this.Name = "ExportProjectDialog";
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
      this.Text = "Export Finished Translation";
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion
  }
}
