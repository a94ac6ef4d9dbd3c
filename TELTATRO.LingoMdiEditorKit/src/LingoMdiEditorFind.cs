/*
 * Handles the Find and Replace command: in update mode it only claims the command, and when run it
 * registers the pane loader on first use, creates and installs the pane if none is docked, then
 * brings it to the front.
 */
using System.Windows.Forms;

using TELTATRO.AppKit;

namespace TELTATRO.LingoMdiEditorKit
{
  public partial class LingoMdiEditor
  {
    /// <summary>
    /// Set once the loader is added, so closing and reopening the pane never registers a second
    /// loader.
    /// </summary>
    bool mFindPaneLoaded;

    /// <summary>Edit > Find and Replace: opens the Find and Replace pane, or brings it to the front.</summary>
    bool OnFindCommand(CommandContext cc)
    {
      if (!(cc.Command is EditFindCommand))
        return false;
      if (cc.InUpdate)
        return true;
      Pane pane = PaneDock.FindPane(FindAndReplacePaneView.PaneName);
      if (pane == null)
      {
        if (!mFindPaneLoaded)
        {
          AddPaneLoader(new FindAndReplacePaneLoader());
          mFindPaneLoaded = true;
        }
        pane = new Pane { Name = FindAndReplacePaneView.PaneName, Title = "Find and Replace", Dock = DockStyle.Right };
        PaneDock.InstallPane(pane);
        LoadPaneView(pane);
      }
      pane.BringPaneToFrontAndFocus();
      return true;
    }
  }
}
