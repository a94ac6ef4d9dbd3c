using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.GridViewEditorKit;
using TELTATRO.LingoDatabaseEditorKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoMdiEditorKit;
using TELTATRO.LingoTermbaseKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.XmlKit;
using Xunit;

namespace Tests {
	[Collection("UI")]
	public class TermbaseTests : IDisposable {
		readonly string mDir = Path.Combine(Path.GetTempPath(), "tbtest" + Guid.NewGuid().ToString("N"));
		readonly TermbaseAdminController mController;

		public TermbaseTests() {
			Directory.CreateDirectory(mDir);
			mController = new TermbaseAdminController(new Registry("Software\\TELTATROTests\\" + Guid.NewGuid().ToString("N")));
		}

		public void Dispose() {
			mController.Dispose();
			Directory.Delete(mDir, true);
		}

		IUrl NewTermbase(string name) {
			IUrl url = new Url(Path.Combine(mDir, name + ".litdb"));
			mController.CreateTermbase(url);
			return url;
		}

		Termbase Open(IUrl url) {
			return mController.GetTermbase(url);
		}

		static void Add(Termbase tb, string en, string de, string context = null) {
			tb.Add(new TermbaseTerm("en", en, context), new TermbaseTerm("de", de, null));
		}

		static T Find<T>(Control parent, string name) where T : Control {
			return (T)parent.Controls.Find(name, true).First();
		}

		/// <summary>Add New Term as the editor pane runs it, then the lookup the Termbase pane makes.</summary>
		[Fact]
		public void TwoTermsAddedFromASegmentAreFoundInASegmentsText() {
			IUrl url = NewTermbase("Manual");
			var md = new AddMultipleTermsDialog();
			md.TermbaseAdminController = mController;
			md.SourceContext = TokenizedString.Create("Open the main window and the file menu.");
			md.TargetContext = TokenizedString.Create("Öffnen Sie das Hauptfenster und das Dateimenü.");
			md.SourceTerms = new StringList { "main window" };
			md.TargetTerms = new StringList { "Hauptfenster" };
			md.Language1 = "en";
			md.Language2 = "de";
			md.Show();
			Find<TextBox>(md, "SourceTerms").AppendText(Environment.NewLine + "file menu");
			Find<TextBox>(md, "TargetTerms").AppendText(Environment.NewLine + "Dateimenü");
			((Button)md.AcceptButton).PerformClick();
			Assert.Equal(DialogResult.OK, md.DialogResult);
			Assert.Equal(url, md.DestinationTermbase.DatabaseWrapper.SourceUrl);
			for (int i = 0; i < md.SourceTerms.Count && i < md.TargetTerms.Count; i++) {
				var t1 = new TermbaseTerm(md.Language1, TokenizedString.CreateFromTagged(md.SourceTerms[i]).DisplayString, md.SourceContext.DisplayString);
				var t2 = new TermbaseTerm(md.Language2, TokenizedString.CreateFromTagged(md.TargetTerms[i]).DisplayString, md.TargetContext.DisplayString);
				md.DestinationTermbase.Add(t1, t2);
			}
			md.Dispose();

			var hits = mController.SearchInTermbases("Close the Main Window first.").ToList();
			Assert.Equal("main window", Assert.Single(hits).Key);
			ITermbaseTerm term = Assert.Single(hits[0].Value.Terms);
			Assert.Equal("Hauptfenster", term.Text);
			Assert.Equal("Öffnen Sie das Hauptfenster und das Dateimenü.", term.Context);
			Assert.Equal(2, mController.SearchInTermbases("file menu, main window").Count());
		}

		[Fact]
		public void AddTermsDialogAsksForATermbaseAndForTerms() {
			string warned = null;
			UserAgent.Responder = (m, b) => { warned = m; return DialogResult.OK; };
			var md = new AddMultipleTermsDialog { TermbaseAdminController = mController, Language1 = "en", Language2 = "de" };
			try {
				md.Show();
				((Button)md.AcceptButton).PerformClick();
				Assert.Contains("termbase", warned);
				Assert.True(md.Visible);
			} finally {
				UserAgent.Responder = null;
				md.Dispose();
			}
		}

		/// <summary>Answers the next dialog of that type when it shows (the editors run theirs modally).</summary>
		static void WhenShown<T>(Action<T> answer) where T : Form {
			var timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) => {
				T dialog = System.Windows.Forms.Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
				if (dialog == null)
					return;
				timer.Dispose();
				answer(dialog);
			};
			timer.Start();
		}

		/// <summary>The termbase editor's grid: a search lists entries, an entry is edited in its dialog, one deleted, one added; Save uploads.</summary>
		[Fact]
		public void TheTermbaseEditorSearchesEditsAddsDeletesAndSaves() {
			IUrl url = NewTermbase("Edit");
			Termbase tb = Open(url);
			Add(tb, "printer", "Drucker");
			Add(tb, "screen", "Bildschirm");
			// the editor opens the file as a termbase of its own, closed with it
			using (var grid = new LingoTermbaseDatabaseGridViewEditor { Termbase = new Termbase(url) }) {
				grid.Init();
				grid.Open(url);
				DataGridViewRow[] rows = grid.GridView.Rows.Cast<DataGridViewRow>().ToArray();
				Assert.Equal(new[] { "printer", "screen" }, rows.Select(r => r.Cells["Terms_1"].Value).OrderBy(v => v));
				DataGridViewRow printer = rows.Single(r => (string)r.Cells["Terms_1"].Value == "printer");
				Assert.Equal("German", printer.Cells["Language2"].Value);

				grid.GridView.ClearSelection();
				printer.Selected = true;
				WhenShown<AddTermDialog>(dlg => {
					Assert.Equal("Drucker", Find<TextBox>(dlg, "Terms2").Text);
					Find<TextBox>(dlg, "Terms2").Text = "Drucker" + Environment.NewLine + "Druckgerät";
					Find<TextBox>(dlg, "Terms1").Text = "printing device";
					((Button)dlg.AcceptButton).PerformClick();
				});
				Assert.True(CommandRouter.TryInvoke(grid, this, new TELTATRO.FileBrowserKit.EditPropertiesCommand()));
				Assert.Equal("Drucker; Druckgerät", printer.Cells["Terms_2"].Value);

				grid.GridView.ClearSelection();
				rows.Single(r => r != printer).Selected = true;
				Assert.True(CommandRouter.TryInvoke(grid, this, new EditDeleteCommand()));
				Assert.True(CommandRouter.TryInvoke(grid, this, new EditNewCommand()));
				int added = grid.GridView.RowCount - 1;
				grid.GridView.RunSetOperation(added, "Language1", "en");
				grid.GridView.RunSetOperation(added, "Language2", "de");
				grid.GridView.RunSetOperation(added, "Terms_1", "<tig><term>mouse</term></tig>");
				grid.GridView.RunSetOperation(added, "Terms_2", "<tig><term>Maus</term></tig>");
				Assert.True(grid.Save());

				Assert.True(CommandRouter.TryInvoke(grid, this, new ViewSearchFilterCommand(), "druck*"));
				Assert.Equal("printing device", grid.GridView.Rows.Cast<DataGridViewRow>().Single().Cells["Terms_1"].Value);
				CommandRouter.TryInvoke(grid, this, new ViewSearchFilterCommand(), "*");
			}
			XmlDocument doc = tb.TermbaseDatabaseWrapper.Search("*");
			Assert.Equal(2, Tbx.TermEntries(doc).Count());
			Assert.Contains("<date>", Tbx.TermEntries(doc).Single(e => e.InnerText.Contains("Drucker")).OuterXml);
			Assert.Empty(mController.SearchInTermbases("the screen"));
			Assert.Equal("Druckgerät", tb.Lookup("a printing device").Single().Value.Terms[1].Text);
			Assert.Equal("Maus", tb.Lookup("the mouse").Single().Value.Terms[0].Text);
		}

		[Fact]
		public void ATermbaseExportedToTbxImportsIntoANewOne() {
			Termbase tb = Open(NewTermbase("Source"));
			Add(tb, "toolbar", "Symbolleiste", "Show the toolbar.");
			tb.Add(new TermbaseTerm("en", "toolbar", null), new TermbaseTerm("fr", "barre d'outils", null));
			Add(tb, "menu", "Menü");
			IUrl tbx = new Url(Path.Combine(mDir, "out.tbx"));
			Assert.Equal(2, tb.ExportTbx(tbx));
			XmlDocument written = new XmlDocument();
			written.Load(tbx.ToFileSystemPath());
			Assert.Equal("TBX-Basic", written.DocumentElement.GetAttribute("type"));
			Assert.Equal("en", written.DocumentElement.GetAttribute("xml:lang"));
			Assert.Equal(2, written.SelectNodes("/martif/text/body/termEntry").Count);

			Termbase copy = Open(NewTermbase("Copy"));
			Assert.Equal(2, copy.ImportTbx(tbx));
			var terms = copy.Lookup("The Toolbar").Single().Value.Terms;
			Assert.Equal(new[] { "de:Symbolleiste", "fr:barre d'outils" }, terms.Select(t => t.Language + ":" + t.Text));
			Assert.Equal("Show the toolbar.", copy.Lookup("die Symbolleiste").Single().Value.Terms[0].Context);
			Assert.Equal("German: Symbolleiste | French: barre d'outils", written.SelectSingleNode("//termEntry").ToTbxTermEntrySummary(new[] { new XmlLanguage("en", "English"), null }));

			File.WriteAllText(Path.Combine(mDir, "bad.tbx"), "<xliff/>");
			Assert.Throws<ApplicationException>(() => copy.ImportTbx(new Url(Path.Combine(mDir, "bad.tbx"))));
		}

		[Fact]
		public void LookupFindsTermsInAnyCaseAndInsideWordsLongestFirstAndGivesTheOtherLanguages() {
			Termbase tb = Open(NewTermbase("Rules"));
			Add(tb, "file", "Datei");
			Add(tb, "File Menu", "Dateimenü");
			tb.Add(new TermbaseTerm("en", "", null), new TermbaseTerm("de", "leer", null));
			var hits = mController.SearchInTermbases("Open the FILE menu of the files.").ToList();
			Assert.Equal(new[] { "File Menu", "file" }, hits.Select(h => h.Key));
			Assert.Equal("Dateimenü", hits[0].Value.Terms.Single().Text);
			Assert.Single(mController.SearchInTermbases("profiles"));
			Assert.Empty(mController.SearchInTermbases("nothing here"));
			Assert.Empty(mController.SearchInTermbases(""));
			// The German side is looked up too, and gives the English term.
			Assert.Equal("file", mController.SearchInTermbases("die Datei").Single().Value.Terms.Single().Text);
		}

		[Fact]
		public void AddingAKnownTermAddsOnlyANewTranslationToItsEntry() {
			Termbase tb = Open(NewTermbase("Pairs"));
			Add(tb, "window", "Fenster");
			Add(tb, "Window", "fenster");
			Add(tb, "window", "Bildschirmfenster");
			var entry = Assert.Single(mController.SearchInTermbases("window"));
			Assert.Equal(new[] { "Fenster", "Bildschirmfenster" }, entry.Value.Terms.Select(t => t.Text));
		}

		[Fact]
		public void OnlyTheReferencedTermbasesAreSearchedAndTheReferencesAreKept() {
			IUrl first = NewTermbase("First");
			IUrl second = NewTermbase("Second");
			Add(Open(first), "key", "Schlüssel");
			Add(Open(second), "key", "Taste");
			Assert.Equal(new[] { "Schlüssel", "Taste" }, mController.SearchInTermbases("key").Select(h => h.Value.Terms[0].Text));
			Assert.Throws<ApplicationException>(() => mController.CreateTermbase(first));
			Assert.False(mController.AddTermbase(new Url(Path.Combine(mDir, "missing.litdb"))));

			mController.RemoveTermbase(first);
			Assert.Equal("Taste", mController.SearchInTermbases("key").Single().Value.Terms[0].Text);
			Assert.True(mController.AddTermbase(first));
			Assert.True(mController.AddTermbase(first));
			Assert.Equal(new[] { second, first }, mController.Termbases);
			File.Delete(second.ToFileSystemPath());
			Assert.Equal("Schlüssel", mController.SearchInTermbases("key").Single().Value.Terms[0].Text);
		}

		[Fact]
		public void TheMainWindowOffersAddingTermsOnlyWhileATermbaseIsReferenced() {
			var references = new Registry(Registry.Shared, "Termbases");
			string saved = references.GetString("Referenced", null);
			var mdi = new LingoMdiEditor();
			try {
				references.Set("Referenced", null);
				Assert.False(CommandRouter.QueryState(mdi, null, new ToolsQuickAddTermbaseTermsCommand(), null, false).Enabled);
				references.Set("Referenced", NewTermbase("Main").ToString());
				Assert.True(CommandRouter.QueryState(mdi, null, new ToolsUploadTermbaseTermCommand(), null, false).Enabled);
				Assert.Same(mdi.TermbaseAdminController, new Editor { OwnerEditor = mdi }.TermbaseAdminController);
			} finally {
				references.Set("Referenced", saved);
				mdi.Dispose();
			}
		}
	}
}
