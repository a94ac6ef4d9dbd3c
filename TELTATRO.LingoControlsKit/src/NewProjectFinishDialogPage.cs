/*
 * Final page of the new-project wizard, showing only a label that asks the user to click Finish.
 * The constructor builds the layout and sets the help topic id. Each activation sets the wizard's
 * subheading and passes null to SetNextPage, so no page is queued after this one. The remaining
 * overrides just forward to the base class.
 */
namespace TELTATRO.LingoControlsKit
{
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Windows.Forms;
  using TELTATRO;
  using TELTATRO.AppKit;
  using TELTATRO.CoreKit;
  using TELTATRO.XmlKit;
  using TELTATRO.XliffKit;
  using TELTATRO.LingoProjectKit;


  //---------------------------------------------------------------------------
  public class NewProjectFinishDialogPage : Dialog
  {
    private IContainer     components;
    private System.Windows.Forms.Label label4;


    //---------------------------------------------------------------------
    public NewProjectFinishDialogPage()
    {
      InitializeComponent();
      // Help identifier for this page; the wizard and the folder page set their own.
      HelpSystemCSHID = "Start_New_Project_Wizard_Ready_Create_Project_Page";
    }

    protected override bool
    OnControlClicked(Control c)
    {
      return base.OnControlClicked(c);
    }

    protected override void
    OnDialogActivated(EventArgs e)
    {
      base.OnDialogActivated(e);
      // Runs on every activation, after the base activation, so returning to this page restores
      // its subheading and next-page state.
      WizardDialog.WizardSubheading = "Ready to create the translated project.";
      WizardDialog.SetNextPage(null);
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
    OnSelectedIndexChanged(Control c)
    {
      base.OnSelectedIndexChanged(c);
    }

    protected override void
    OnUpdateUI(Control c)
    {
      base.OnUpdateUI(c);
    }

    protected override void
    OnValidateInput(CancelEventArgs e)
    {
      base.OnValidateInput(e);
    }


#region C#Forge - Auto-Generated Code
//-----------------------------------------------------------------------------
    // Clean up any resources being used.
    protected override void Dispose( bool disposing )
    {
      // Owned components are freed only on an explicit dispose; base disposal always runs.
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    #region Windows Form Designer generated code
    // Required method for Designer support - do not modify
    // the contents of this method with the code editor.
    //-------------------------------------------------------------------------
    private void InitializeComponent()
    {
      this.label4 = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // label4
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point ( 40, 44);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(372, 13);
      this.label4.TabIndex = 22;
      this.label4.Text = "Click Finish to start copying the source project files to the new project";
      // NewProjectFinishDialogPage
      this.ClientSize = new System.Drawing.Size(594, 359);
      this.Controls.Add(this.label4);
      this.MinimizeBox = false;
      this.MinimumSize = new System.Drawing.Size(434, 176);
      this.Name = "NewProjectFinishDialogPage";
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
      this.Text = "Start";
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion
//-----------------------------------------------------------------------------
#endregion
  }; // NewProjectFinishDialogPage
}; // TELTATRO.LingoControlsKit
