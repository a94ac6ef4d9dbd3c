namespace TELTATRO.LingoControlsKit
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Windows.Forms;
  using TELTATRO.AppKit;
  using TELTATRO.XmlKit;

  /// <summary>
  /// Second page of the new project wizard: source and target language
  /// (attribute_SourceLanguage, attribute_TargetLanguage) and whether to apply a translation
  /// memory (attribute_UseTranslationMemory).
  /// </summary>
  public class NewProjectSelectLanguageDialogPage : Dialog
  {
    readonly ComboBox mSourceLanguage = NewLanguageBox("SourceLanguage", 40);
    readonly ComboBox mTargetLanguage = NewLanguageBox("TargetLanguage", 96);
    readonly CheckBox mUseTranslationMemory = new CheckBox { Name = AttributePrefix + "UseTranslationMemory", Text = "Apply the translation memory to the new project", Location = new Point(40, 140), AutoSize = true };

    static ComboBox NewLanguageBox(string name, int y)
    {
      return new ComboBox
      {
        Name = AttributePrefix + name, Location = new Point(40, y), Width = 300, DropDownStyle = ComboBoxStyle.DropDownList,
        DisplayMember = "Language", ValueMember = "Code",
        // Its own binding context lists the languages at once, so the bag's languages can be
        // selected before the page is shown.
        BindingContext = new BindingContext(),
        DataSource = new List<XmlLanguage>(XmlLanguageManager.Shared.Languages)
      };
    }

    public NewProjectSelectLanguageDialogPage()
    {
      ClientSize = new Size(594, 300);
      Text = "Languages";
      Controls.Add(new Label { Text = "Source language:", Location = new Point(40, 20), AutoSize = true });
      Controls.Add(new Label { Text = "Target language:", Location = new Point(40, 76), AutoSize = true });
      Controls.AddRange(new Control[] { mSourceLanguage, mTargetLanguage, mUseTranslationMemory });
    }

    protected override void OnDialogActivated(EventArgs e)
    {
      base.OnDialogActivated(e);
      WizardDialog.WizardSubheading = "Choose the languages to translate from and into.";
    }

    protected override void OnValidateInput(CancelEventArgs e)
    {
      base.OnValidateInput(e);
      if (Equals(mSourceLanguage.SelectedValue, mTargetLanguage.SelectedValue))
      {
        UA.ReportWarning("The source and target language must differ.");
        e.Cancel = true;
      }
    }
  }
}
