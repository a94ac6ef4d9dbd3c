using System;
using System.Linq;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;

namespace TELTATRO.LingoDatabaseEditorKit
{
	/// <summary>The "Overview" page of a translation memory (or termbase): its file, entry count and language pairs.</summary>
	public class BasicTranslationMemoryDialogPage : Dialog
	{
		readonly TextBox mOverview = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };

		public BasicTranslationMemoryDialogPage()
		{
			Text = "Basic";
			Controls.Add(mOverview);
		}

		protected override void OnDialogVisible(EventArgs e)
		{
			base.OnDialogVisible(e);
			LoadOverview();
		}

		protected override void OnDialogActivated(EventArgs e)
		{
			base.OnDialogActivated(e);
			LoadOverview();
		}

		/// <summary>The file and the number of entries of the editor's database, and a memory's language pairs.</summary>
		void LoadOverview()
		{
			LingoDatabaseEditor editor = FindCallerEditor() as LingoDatabaseEditor;
			IDatabaseWrapper w = editor == null ? null : editor.DatabaseWrapper;
			if (w == null)
				return;
			w.ComputeFullCount = true;
			w.Search("*");
			string text = string.Format("File: {0}\r\nEntries: {1}", w.SourceUrl.ToUIString(), w.LastFullCount);
			LingoTranslationMemoryDatabaseWrapper tm = w as LingoTranslationMemoryDatabaseWrapper;
			if (tm != null)
				text += "\r\nLanguage pairs: " + string.Join(", ", tm.GetLanguagePairs().Select(p => p.ToString()));
			mOverview.Text = text;
		}
	}
}
