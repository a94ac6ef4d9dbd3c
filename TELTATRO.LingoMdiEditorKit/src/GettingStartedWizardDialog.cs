/*
 * A startup wizard with a single GettingStartedDialogPage and all navigation buttons hidden. On
 * init it seeds a property bag with a folder, a project name and an action taken from Registry,
 * falling back to defaults. The name is then made unique as a project folder in that location. On
 * close it stores the show-on-launch checkbox under ShowOnceRegistryKey and writes each bag entry
 * back to Registry.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.AppKit.Controls;
using TELTATRO.ControlsKit;
using TELTATRO.CoreKit;

namespace TELTATRO.LingoMdiEditorKit
{
public class GettingStartedWizardDialog : WizardDialog
{
  public GettingStartedWizardDialog(UrlList urls)
  {
    HelpSystemCSHID = "Getting_Started_Wizard";

    ShowCheckBox.Visible = true;
    ShowCheckBox.Text = "Show this dialog on launch";

    AddPage(new GettingStartedDialogPage(urls), "Start");

    FinishAction = null;
    this.Text = "Getting Started Wizard";

    this.MinimumSize = new Size(594, 405);
    BackButton.Visible = false;
    NextButton.Visible = false;
    FinishButton.Visible = false;
  }

  /// <summary>
  /// Where the show-on-launch choice is read in OnDialogInit and written in OnClosed; it can be
  /// changed before the dialog is shown.
  /// </summary>
  private string _ShowOnceRegistryKey = "UI/ShowOnce/StartUp/DisplayWizard";
  public string ShowOnceRegistryKey
  {
    get { return _ShowOnceRegistryKey; }
    set { _ShowOnceRegistryKey = value; }
  }

  protected override void OnClosed(EventArgs e)
  {
    // The bool is stored as its string form, "True" or "False".
    TELTATRO.CoreKit.Registry.SharedTorbeTra.SetAttribute(ShowOnceRegistryKey, ShowCheckBox.Checked.ToString());

    foreach(PropertyPath path in PropertyBag)
    {
      // Each entry is stored under the element at index 1 of its property path.
      string key = path.TryGetAt(1);
      string value = PropertyBag.GetString(path);
      Registry.Set(key, value);
    }

    base.OnClosed(e);
  }

  protected override void OnDialogInit(EventArgs e)
  {
    Url default_path = Url.UserDocumentsPath.ToUrl();
    default_path.AppendFolder("My Projects");
    default_path.AppendFolder("Samples");

    // A missing or empty stored folder falls back to Documents\My Projects\Samples.
    string path = Registry.GetString("Folder", null);
    if(string.IsNullOrEmpty(path)) path = default_path.ToFileSystemPath();

    string name = Registry.GetString("Name", null);
    if(string.IsNullOrEmpty(name)) name = "SampleProject";

    Url folder = new Url(path);
    // (a project is the folder <name>.lingo)
    IUrl uniqueUrl = folder.AddFolder(name).AddExtension(TELTATRO.LingoProjectKit.LingoProject.FolderExtension);
    // If the project folder already exists, GenerateUniqueUrl supplies another Url, and the name
    // box gets its name without extension.
    uniqueUrl = FileSystem.Shared.GenerateUniqueUrl(uniqueUrl);

    name = uniqueUrl.NameWithoutExtension;

    string action = Registry.GetString("Action", null);
    // Only a missing action falls back to create; an empty string is kept, unlike the folder and
    // name.
    if(action == null) action = GettingStartedDialogPage.ActionCreate;

    PropertyBag = new PropertyBag(DialogPropertyPath.Delimiter);
    PropertyBag["attribute_Folder"] = path;
    PropertyBag["attribute_Action"] = action;
    PropertyBag["attribute_Name"] = name;
			
    // The accept bag is the same instance, so page edits show up in it.
    AcceptPropertyBag = PropertyBag;

    // Defaults to checked when nothing is stored.
    ShowCheckBox.Checked = TELTATRO.CoreKit.Registry.SharedTorbeTra.GetBool(ShowOnceRegistryKey, true);

    base.OnDialogInit(e);
  }

  #region Windows Form Designer generated code
  /// <summary> 
  /// Required method for Designer support - do not modify 
  /// the contents of this method with the code editor.
  /// </summary>
  private void InitializeComponent()
  { 
    this.SuspendLayout();
    this.ClientSize = new System.Drawing.Size(586, 303);
    this.MinimumSize = new System.Drawing.Size(594, 341);
    this.Name = "GettingStartedWizardDialog";
    this.ResumeLayout(false);
    this.PerformLayout();
  }
  #endregion
}
}
