using System;
using System.Windows.Forms;

using TELTATRO.AppKit;

namespace TELTATRO.LingoDatabaseEditorKit
{
	/// <summary>
	/// The "Entries" page of a database editor: the grid editor of the database, opened on the
	/// editor's file. Commands the editor does not handle go to the grid editor.
	/// </summary>
	public class SearchDialogPage : Dialog, IResponder
	{
		public SearchDialogPage()
		{
			Text = "Entries";
		}

		public LingoDatabaseGridViewEditor GridViewEditor { get; set; }

		protected override void OnDialogInit(EventArgs e)
		{
			base.OnDialogInit(e);
			Editor parent = FindCallerEditor();
			if (GridViewEditor == null || parent == null)
				return;
			GridViewEditor.ParentEditor = parent;
			GridViewEditor.OwnerEditor = parent;
			GridViewEditor.Dock = DockStyle.Fill;
			Controls.Add(GridViewEditor);
			GridViewEditor.Init();
			try
			{
				GridViewEditor.Open(parent.CurrentUrl);
			}
			catch (ApplicationException ex)
			{
				UA.ReportWarning(ex.Message);
			}
		}

		public bool OnCommand(CommandContext cc)
		{
			return GridViewEditor != null && GridViewEditor.OnCommand(cc);
		}

		public IResponder GetNextResponder()
		{
			return null;
		}

		public IResponder GetFirstResponder()
		{
			return this;
		}
	}
}
