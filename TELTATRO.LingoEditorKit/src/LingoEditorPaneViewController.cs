/*
 * Handles the view commands that open the Dictionary and Termbase side panes, and builds their
 * views when a pane is loaded. Outside the update pass, an open command looks the pane up in the
 * dock by name. If the pane exists, it is focused. If not, a new right-docked pane is installed,
 * the editor is asked to load its view, and the pane is then focused. During the update pass the
 * command is only enabled, and it is checked when the pane exists. The pane names tie FindPane,
 * the install methods and NewPaneView together.
 */
using System.Xml.XPath;
using System.Collections.Generic;
using System.Windows.Forms;

using TELTATRO;
using TELTATRO.AppKit;
using TELTATRO.XmlKit;
using TELTATRO.LingoControlsKit;

namespace TELTATRO.LingoEditorKit
{
	public class LingoEditorPaneViewController : ResponderController, IPaneLoader
	{
		public LingoEditorPaneViewController(IResponder r) : base(r) 
		{
		}

        /// <summary>
        /// Dispatches by command type and returns false for any other command to signal that it was
        /// not handled.
        /// </summary>
        public bool OnCommand(CommandContext cc)
        {
            if (cc.Command is LingoMdiEditorApi.ViewOpenDictionaryPaneCommand)
                return OnViewOpenDictionaryPaneCommand(cc);
            if (cc.Command is LingoMdiEditorApi.ViewOpenTermbasePaneCommand)
                return OnViewOpenTermbasePaneCommand(cc);
            return false;
        }

        protected bool OnViewOpenDictionaryPaneCommand(CommandContext cc)
        {
            Pane pane = PaneDock.FindPane("Dictionary");
            // The update pass only refreshes menu state: the check mark mirrors whether the pane
            // already exists, and nothing is created.
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                cc.Checked = (pane != null);
                return true;
            }

            // If the pane exists, just bring it into focus
            if (pane != null)
            {
                pane.BringPaneToFrontAndFocus();
                return true;
            }

            // The pane passed on is the one returned by the dock's InstallPane, not the local
            // instance built by the installer.
            pane = InstallDictionaryPane(PaneDock);
            Editor.LoadPaneView(pane);
            pane.BringPaneToFrontAndFocus();
            return true;
        }

        protected bool OnViewOpenTermbasePaneCommand(CommandContext cc)
        {
            Pane pane = PaneDock.FindPane("Termbase");
            if (cc.InUpdate)
            {
                cc.Enabled = true;
                cc.Checked = (pane != null);
                return true;
            }

            // If the pane exists, just bring it into focus
            if (pane != null)
            {
                pane.BringPaneToFrontAndFocus();
                return true;
            }

            pane = InstallTermbasePane(PaneDock);
            Editor.LoadPaneView(pane);
            pane.BringPaneToFrontAndFocus();
            return true;
        }

        #region IPaneLoader Members
        #region InstallPane
        private Pane InstallTermbasePane(PaneDock paneDock)
        {
            Pane pane = new Pane();
            pane.Name = "Termbase";
            pane.PaneStyle = PaneStyle.Classic;
            pane.Dock = DockStyle.Right;
            // Both installers build the same classic pane, 320 by 150 and docked right; only the
            // name differs, and it must match the strings used by FindPane and NewPaneView.
            pane.Width = 320;
            pane.Height = 150;
            return paneDock.InstallPane(pane);
        }

        private Pane InstallDictionaryPane(PaneDock paneDock)
        {
            Pane pane = new Pane();
            pane.Name = "Dictionary";
            pane.PaneStyle = PaneStyle.Classic;
            pane.Dock = DockStyle.Right;
            pane.Width = 320;
            pane.Height = 150;
            return paneDock.InstallPane(pane);
        }
        #endregion

        protected IPaneView NewDictionaryPaneView(Pane pane)
        {
            pane.Title = "Dictionary";
            // A throwaway command instance supplies the icon, so the pane shows the same image as
            // the command that opens it.
            pane.Image = (new LingoMdiEditorApi.ViewOpenDictionaryPaneCommand()).Image;
            return new DictionaryPaneView();
        }

        protected IPaneView NewTermbasePaneView(Pane pane)
        {
            pane.Title = "Termbase";
            pane.Image = (new LingoMdiEditorApi.ViewOpenTermbasePaneCommand()).Image;
            return new TermbasePaneView();
        }

		#region NewPaneView
		/// <summary>
		/// Dispatches on pane name; any name other than Dictionary or Termbase yields null, so this
		/// loader builds no view for it.
		/// </summary>
		public IPaneView NewPaneView(Pane pane)
		{
			if (pane.Name == "Dictionary")
			{
				return NewDictionaryPaneView(pane);
			}
			if (pane.Name == "Termbase")
			{
				return NewTermbasePaneView(pane); 
			}
			
			return null;

		}
		#endregion
        #endregion
	}
}
