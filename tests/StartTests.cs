/*
 * Start-up tests for both applications. Start builds a main window the way the program's start-up
 * does, minus the message loop. The tests check the window title, the top-level menus, the trial
 * state read from a start date in the current user's registry, and command state in the File menu.
 * The expired-trial test writes today's date back afterwards, so later tests can still run the
 * application.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using App.Align;
using App.Lingo;
using B3.AlignMdiEditorKit;
using TELTATRO.AppKit;
using TELTATRO.LingoMdiEditorKit;
using Xunit;

namespace Tests {
	/// <summary>Starts the programs as their Main does, without the message loop.</summary>
	public static class Start {
		/// <summary>
		/// StartUpShared runs before CreateMainWindow. An empty CommandLineFiles gives the window
		/// no files to open.
		/// </summary>
		public static Form Lingo(out LingoApplication app) {
			app = new LingoApplication();
			app.StartUpShared();
			app.CommandLineFiles = new string[0];
			return app.CreateMainWindow(new LingoMdiEditor());
		}

		/// <summary>
		/// Text of each top-level menu item, with the '&amp;' access-key markers kept.
		/// </summary>
		public static string[] MenuTitles(Form form) {
			var editor = (MdiEditor)((EditorForm)form).Editor;
			return editor.MenuBar.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray();
		}
	}

	[Collection("UI")]
	public class StartTests {
		/// <summary>
		/// Written with the invariant culture, so the date reads the same under any regional
		/// settings.
		/// </summary>
		static void SetTrialStart(DateTime start) {
			using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\TorbeTra\Lingo\License"))
				key.SetValue("TrialStart18", start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
		}

		[Fact]
		public void LingoStartsInTrialWithItsMenusAndRefusesAMadeUpKey() {
			SetTrialStart(DateTime.Today);
			LingoApplication app;
			Form form = Start.Lingo(out app);
			Assert.True(app.CanRun);
			Assert.Equal("TorbeTra Lingo V5", form.Text);
			Assert.Equal(new[] { "&File", "&Edit", "&View", "&Project", "&Tools", "T&ranslate", "&Help" }, Start.MenuTitles(form));
			Assert.True(GlobalVariables.InTrial);
			// A made-up key is refused and the application stays in trial.
			Assert.False(app.LicenseController.Activate("NTpMaW5nbw==.AAAA"));
			Assert.True(GlobalVariables.InTrial);
		}

		[Fact]
		public void LingoDoesNotOpenOnceTheTrialIsOver() {
			string reported = null;
			UserAgent.Responder = (message, buttons) => { reported = message; return DialogResult.OK; };
			try {
				// Over 30 days ago, or after today (a start date moved ahead does not lengthen the trial).
				foreach (DateTime start in new[] { DateTime.Today.AddDays(-31), DateTime.Today.AddDays(1) }) {
					reported = null;
					SetTrialStart(start);
					var app = new LingoApplication();
					app.StartUpShared();
					// For both dates the application refuses to run, and the message mentions the
					// trial.
					Assert.False(app.CanRun);
					Assert.Contains("trial", reported);
				}
			} finally {
				UserAgent.Responder = null;
				SetTrialStart(DateTime.Today);
			}
		}

		[Fact]
		public void AlignStartsWithItsMenus() {
			var app = new AlignApplication();
			app.StartUpShared();
			app.CommandLineFiles = new string[0];
			Form form = app.CreateMainWindow(new AlignMdiEditor());
			Assert.True(app.CanRun);
			Assert.Equal("TorbeTra Align", form.Text);
			Assert.Equal(new[] { "&File", "&Edit", "&View", "&Tools", "T&ranslate", "&Help" }, Start.MenuTitles(form));
		}

		[Fact]
		public void ACommandWithoutHandlerIsDisabledAndExitClosesTheWindow() {
			LingoApplication app;
			Form form = Start.Lingo(out app);
			var editor = (MdiEditor)((EditorForm)form).Editor;
			form.Show();
			ToolStripItem[] file = editor.Menu("&File").DropDownItems.Cast<ToolStripItem>().ToArray();
			// UpdateItems sets each item's Enabled state from its command. With no project open,
			// Export Project is disabled while Exit stays enabled.
			CommandRouter.UpdateItems(editor.Menu("&File").DropDownItems);
			Assert.False(file.Single(i => (i.Tag as CommandBinding)?.Command is TELTATRO.LingoMdiEditorApi.FileExportProjectCommand).Enabled);
			ToolStripItem exit = file.Single(i => i.Text == "E&xit");
			Assert.True(exit.Enabled);
			exit.PerformClick();
			// After Exit the form has either been disposed or hidden; both count as closed.
			Assert.True(form.IsDisposed || !form.Visible);
		}
	}
}
