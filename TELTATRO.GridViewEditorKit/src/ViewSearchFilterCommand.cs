/*
 * Puts a text box on the toolbar for the search command. Pressing Enter invokes the command with
 * the typed text as its argument, through the responder bound to the box.
 */
using System.Windows.Forms;

using TELTATRO.AppKit;

namespace TELTATRO.GridViewEditorKit {
	/// <summary>The search box of a database editor: Enter searches for the text typed ('*' for all).</summary>
	[ViewCommandGroup]
	public class ViewSearchFilterCommand : Command {
		public override string MenuTitle { get { return "Search"; } }
		public override string ToolTipText { get { return "Type the text to search for and press Enter ('*' for all, '?' for any letter)"; } }
		public override int Width { get { return 150; } }

		protected override ToolStripItem CreateToolStripItem(ToolStrip strip) {
			return new SearchFilterTextBox(this) { AutoSize = false, Width = Width };
		}

		class SearchFilterTextBox : ToolStripTextBox, ICommandItemUpdater {
			readonly Command mCommand;

			public SearchFilterTextBox(Command command) {
				mCommand = command;
				KeyDown += (s, e) => {
					var binding = Tag as CommandBinding;
					if (e.KeyCode != Keys.Enter || binding == null)
						return;
					// The key press is not passed on to the box.
					e.SuppressKeyPress = true;
					CommandRouter.TryInvoke(binding.Responder, this, mCommand, Text);
				};
			}

			public void Update(CommandContext cc) {
				Enabled = cc.Enabled;
				// Text from the update pass replaces the box's text only while the user is not
				// typing in it, so a search being typed is not overwritten.
				if (!Focused && cc.Value != null)
					Text = cc.Value.ToString();
			}
		}
	}
}
