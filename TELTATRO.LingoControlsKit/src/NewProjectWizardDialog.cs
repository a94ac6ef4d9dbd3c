/*
 * Collects settings for a new project across the Start, SelectLanguage, Folder and Finish pages.
 * Each typed property reads or writes an "attribute_" key in PropertyBag, which also serves as
 * AcceptPropertyBag. The constructor seeds the action and the default languages from the registry.
 * OnUpdateUI copies control values into the root dialog's bag and enables OK only when the
 * required entries are filled. SaveSettings writes the languages back for next time.
 */
namespace TELTATRO.LingoControlsKit
{
  using System;
  using TELTATRO;
  using TELTATRO.AppKit;
  using TELTATRO.CoreKit;
  using System.Windows.Forms;

  public class NewProjectWizardDialog : WizardDialog
  {
    /// <summary>
    /// Must be set before the dialog initialises. OnDialogInit copies it into the bag as
    /// attribute_SourceProject, and later changes are not copied.
    /// </summary>
    IUrl mStartupProject;

    public IUrl StartupProject
    {
      get { return mStartupProject; }
      set { mStartupProject = value; }
    }

    public string SourceLanguage
    { get { return PropertyBag.GetString("attribute_SourceLanguage"); } protected set { PropertyBag["attribute_SourceLanguage"] = value; } }

    public string TargetLanguage
    { get { return PropertyBag.GetString("attribute_TargetLanguage"); } protected set { PropertyBag["attribute_TargetLanguage"] = value; } }

    public string Name
    { get { return PropertyBag.GetString("attribute_Name"); } protected set { PropertyBag["attribute_Name"] = value; } }

    public string Folder
    { get { return PropertyBag.GetString("attribute_Folder"); } protected set { PropertyBag["attribute_Folder"] = value; } }

    /// <summary>
    /// Kept in the bag as one '|'-joined string, so URLs a and b are stored as "a|b". Each get
    /// builds a new UrlList, so edits to the returned list are lost unless assigned back.
    /// </summary>
    public UrlList SourceFiles
    { get { return new UrlList(PropertyBag.GetString("attribute_SourceFiles"), '|'); } protected set { PropertyBag["attribute_SourceFiles"] = value.ToString("|"); } }

    public string OfficeMLFile
    { get { return PropertyBag.GetString("attribute_OfficeMLFile"); } protected set { PropertyBag["attribute_OfficeMLFile"] = value; } }

    /// <summary>
    /// Reads false when the key has never been set.
    /// </summary>
    public bool UseTranslationMemory
    { get { return PropertyBag.GetBoolean("attribute_UseTranslationMemory", false); } protected set { PropertyBag["attribute_UseTranslationMemory"] = value; } }

    public NewProjectWizardDialog()
    {
      HelpSystemCSHID = "Start_New_Project_Wizard";
      ShowCheckBox.Visible = false;
      AddPage(new NewProjectStartDialogPage(), "Start");
      AddPage(new NewProjectSelectLanguageDialogPage(), "SelectLanguage");
      AddPage(new NewProjectFolderDialogPage(), "Folder");
      AddPage(new NewProjectFinishDialogPage(), "Finish");
      WizardIcon = ExternalImageManager.Shared.GetImage(new Url("resources:Images/LingoWizard.ico"));

      WizardHeading = "Start a new Lingo project...";
      WizardSubheading = "";
      Text = "Start New Project Wizard";
      // The bag has to exist before the language setters below write into it.
      PropertyBag = new PropertyBag(DialogPropertyPath.Delimiter);
      PropertyBag["attribute_Action"] = "Create";
      SourceLanguage = Registry.Shared.GetString("DefaultLanguages/SourceLanguage", "en");
      TargetLanguage = Registry.Shared.GetString("DefaultLanguages/TargetLanguage", "ja");

      AcceptPropertyBag = PropertyBag;
    }

    protected override void
    OnAcceptInput(EventArgs e)
    {
      base.OnAcceptInput(e);
    }


    protected override bool
    OnControlClicked(Control c)
    {
      // The bag is refreshed before the base class handles the accept click, so the last edits are
      // included.
      if (c == AcceptButton)
      {
        SaveToPropertyBag(AcceptPropertyBag);
        OnUpdateUI(null);
      }
      return base.OnControlClicked(c);
    }

    protected override void
    OnDialogInit(EventArgs e)
    {
      base.OnDialogInit(e);

      if (mStartupProject != null)
      {
        PropertyBag["attribute_SourceProject"] = mStartupProject.ToString();
      }
    }

    protected override void
    OnUpdateUI(Control c)
    {
      base.OnUpdateUI(c);
      // Controls are copied into the bag only while InSetControl is zero; the enable check below
      // runs either way.
      if (InSetControl == 0)
      {
        SaveToPropertyBag(RootDialog.PropertyBag);
      }
      var action = RootDialog.PropertyBag.GetString("attribute_Action");
      var source = RootDialog.PropertyBag.GetString("attribute_SourceFiles");
      var name = RootDialog.PropertyBag.GetString("attribute_Name");
      var folder = RootDialog.PropertyBag.GetString("attribute_Folder");

      // FinishAction is set to "Create" by the folder page on activation; the other four values
      // are read back from the root dialog's bag that was just filled.
      var ok =
        !string.IsNullOrEmpty(FinishAction) && 
        !string.IsNullOrEmpty(source) &&
        !string.IsNullOrEmpty(action) &&
        !string.IsNullOrEmpty(name) &&
        !string.IsNullOrEmpty(folder);

      EnableOkButton(ok);
    }

    protected override void
    SaveSettings()
    {
      base.SaveSettings();
      // Stored so the next wizard's constructor offers these languages as defaults.
      Registry.Shared.Set("DefaultLanguages/SourceLanguage", SourceLanguage);
      Registry.Shared.Set("DefaultLanguages/TargetLanguage", TargetLanguage);
    }
  } //NewProjectWizardDialog
} //TELTATRO.LingoControlsKit
