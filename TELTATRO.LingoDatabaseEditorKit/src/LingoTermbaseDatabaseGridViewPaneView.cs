using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.FileBrowserKit;
using TELTATRO.GridViewEditorKit;

namespace TELTATRO.LingoDatabaseEditorKit
{
	/// <summary>
	/// The grid of a termbase's entries: whole entries are selected, and a double-click opens the
	/// entry for editing (its cells are read-only).
	/// </summary>
	public class LingoTermbaseDatabaseGridViewPaneView : GridViewPaneView
	{
		public LingoTermbaseDatabaseGridViewPaneView()
		{
			SelectionMode = DataGridViewSelectionMode.FullRowSelect;
		}

		protected override void OnCellDoubleClick(DataGridViewCellEventArgs e)
		{
			base.OnCellDoubleClick(e);
			if (e.RowIndex >= 0 && Editor != null)
				CommandRouter.TryInvoke(Editor, this, new EditPropertiesCommand());
		}
	}
}
