/*
 * Numeric page box for a toolbar that follows a command context. Values above Maximum are clamped,
 * written back to the context and followed by a NavigateLastPageCommand. The enabled state follows
 * the context only while the box lacks focus.
 */
namespace TELTATRO.LingoControlsKit
{
  using TELTATRO;
  using TELTATRO.AppKit;
  using TELTATRO.CoreKit;
  using TELTATRO.LingoMdiEditorApi;

  public class PaginationToolStripHost : TELTATRO.AppKit.LabeledNumericUpDownToolStripHost
  {
    public PaginationToolStripHost(string text) :
    base
    (
      text
    )
    {}

    protected override void
    Dispose
    (
      bool disposing
    )
    {
      base.Dispose(disposing);
    }

    public override void
    Update(CommandContext cc)
    {
      if (cc.Value != null)
      {
        // With Maximum 10, a value of 12 sets both box and context to 10 and sends the last-page
        // command. Non-numeric text reads as -1 and goes to the else branch.
        var currentValue = TELTATRO.CoreKit.Value.GetDecimalValue(cc.Value, -1);
        if (currentValue > Maximum)
        {
          Value = Maximum;
          cc.Value = Maximum;
          CommandRouter.TryInvoke(cc.FirstResponder, this, new NavigateLastPageCommand());
        }
        else
        {
          Value = cc.Value;
        }
      }
      if (!Control.ContainsFocus)
      {
        Enabled = cc.Enabled;
      }
    } // Update
  } // PaginationToolStripHost
}; // TELTATRO.LingoControlsKit
