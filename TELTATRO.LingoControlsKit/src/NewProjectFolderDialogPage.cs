/*
 * Folder page of the new-project wizard, built on FolderDialogPage. It names "Finish" as the
 * following page and, on each activation, sets the wizard's finish action to "Create" before
 * running the base activation.
 */
namespace TELTATRO.LingoControlsKit
{
  using System;
  using System.Windows.Forms;
  using TELTATRO;
  using TELTATRO.AppKit;
  using TELTATRO.CoreKit;
  using TELTATRO.XmlKit;
  using TELTATRO.XliffKit;


  //---------------------------------------------------------------------------
  public class NewProjectFolderDialogPage : FolderDialogPage
  {
    protected override string NextPageName
    {
      get { return "Finish";}
    }

    public NewProjectFolderDialogPage()
    {
      HelpSystemCSHID = "Start_New_Project_Wizard_Enter_Project_Name_Folder_Page";
    }

    protected override void
    OnDialogActivated(EventArgs e)
    {
      WizardDialog.FinishAction = "Create";
      base.OnDialogActivated(e);
    }
  } // NewProjectFolderDialogPage
}; // TELTATRO.LingoControlsKit
