using System;
using System.Linq;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;

namespace TELTATRO.LingoDatabaseEditorKit
{
	/// <summary>The "Overview" page of a translation memory: its file, entry count and language pairs.</summary>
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

		void LoadOverview()
		{
			LingoDatabaseEditor editor = FindCallerEditor() as LingoDatabaseEditor;
			LingoTranslationMemoryDatabaseWrapper w = editor == null ? null : editor.DatabaseWrapper as LingoTranslationMemoryDatabaseWrapper;
			if (w == null)
				return;
			w.ComputeFullCount = true;
			w.Search("*", null, null, 0, 1);
			mOverview.Text = string.Format("File: {0}\r\nEntries: {1}\r\nLanguage pairs: {2}", w.SourceUrl.ToUIString(), w.LastFullCount,
				string.Join(", ", w.GetLanguagePairs().Select(p => p.ToString())));
		}
	}
}
