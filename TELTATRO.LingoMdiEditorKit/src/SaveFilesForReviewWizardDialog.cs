/*
 * A review-save wizard with a file-selection page and a Generate page, and with Next and Back
 * hidden. While FinishAction is set, the accept button jumps straight to Generate instead of
 * finishing, then clears FinishAction so later presses go to the base handler.
 */
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoControlsKit;
using TELTATRO.LingoProjectKit;

namespace TELTATRO.LingoMdiEditorKit
{
public class SaveFilesForReviewWizardDialog : WizardDialog
{ 
  public SelectOutputFilesDialogPage FilesPage
  {
    get; set;
  }

  public UrlList ProjectFiles
  {
    get; set;
  }

  public SaveFilesForReviewWizardDialog(LingoProject project)
  {
    HelpSystemCSHID = "Save_for_Review_Dialog";

    ShowCheckBox.Visible = false;
    NextButton.Visible = false;
    BackButton.Visible = false;

    FilesPage = new SelectOutputFilesDialogPage(project);
    AddPage(FilesPage, "SelectOutputFiles");
    AddPage(new GenerateOutputDialogPage(project), "Generate"); 

    WizardHeading = "Save files for review...";
    WizardSubheading = "";

    FinishAction = "Generate";

    this.Text = "Save for Review";

    PropertyBag = new PropertyBag(DialogPropertyPath.Delimiter);
    AcceptPropertyBag = PropertyBag;
  }

    protected override bool OnControlClicked(System.Windows.Forms.Control c)
    { 
      if(c == AcceptButton && FinishAction != null)
      {
        // If SelectPage fails, FinishAction stays set and the click is still marked handled, so
        // the dialog stays on the current page.
        ClearPageHistory();

	if(SelectPage("Generate"))
        { 
          FinishAction = null;
	  // After the jump the cancel button becomes the dialog's cancel button and no next page is
	  // set.
	  MakeCancelButtonCancelButton();
	  SetNextPage(null);
	}

        return true;
      }

      return base.OnControlClicked(c);
    }
}
}
