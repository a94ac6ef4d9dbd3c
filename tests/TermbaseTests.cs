/*
 * Tests for termbases. A TermbaseAdminController, given its own registry key under a new GUID,
 * creates, references and searches termbase files in a temporary folder. The Termbase pane and the
 * termbase editors are driven inside LingoWindow, a shown form with a one-file project open in its
 * editor. WhenShown answers dialogs that the editors run modally; it must be set up before the
 * command that opens them. Tests that change the shared "Termbases/Referenced" setting save it
 * first and restore it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.GridViewEditorKit;
using TELTATRO.LingoControlsKit;
using TELTATRO.LingoDatabaseEditorKit;
using TELTATRO.LingoEditorKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoMdiEditorKit;
using TELTATRO.LingoTermbaseKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.XmlEditorKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlTextKit;
using Xunit;

namespace Tests {
	[Collection("UI")]
	public class TermbaseTests : IDisposable {
		readonly string mDir = Path.Combine(Path.GetTempPath(), "tbtest" + Guid.NewGuid().ToString("N"));
		readonly TermbaseAdminController mController;

		public TermbaseTests() {
			Directory.CreateDirectory(mDir);
			// Each instance gets its own registry key, so the termbases it references do not carry
			// over into other tests.
			mController = new TermbaseAdminController(new Registry("Software\\TELTATROTests\\" + Guid.NewGuid().ToString("N")));
		}

		public void Dispose() {
			mController.Dispose();
			Directory.Delete(mDir, true);
		}

		/// <summary>
		/// Creates an empty termbase file named &lt;name&gt;.litdb. From then on the controller
		/// also searches it, in creation order.
		/// </summary>
		IUrl NewTermbase(string name) {
			IUrl url = new Url(Path.Combine(mDir, name + ".litdb"));
			mController.CreateTermbase(url);
			return url;
		}

		Termbase Open(IUrl url) {
			return mController.GetTermbase(url);
		}

		/// <summary>
		/// Adds an English term, with an optional context, paired with a German term in a single
		/// Add call.
		/// </summary>
		static void Add(Termbase tb, string en, string de, string context = null) {
			tb.Add(new TermbaseTerm("en", en, context), new TermbaseTerm("de", de, null));
		}

		static T Find<T>(Control parent, string name) where T : Control {
			return (T)parent.Controls.Find(name, true).First();
		}

		/// <summary>
		/// Add New Term from a segment in the Lingo editor, then the Termbase pane on another segment:
		/// it finds the terms, Retrieve Term puts one in the target, Refresh looks again.
		/// </summary>
		[Fact]
		public void TermsAddedFromASegmentAreFoundInTheTermbasePaneAndOneIsInserted() {
			// The list of referenced termbases is shared through Registry.Shared. It is cleared so
			// only the termbase made here counts, and restored in finally.
			var references = new Registry(Registry.Shared, "Termbases");
			string saved = references.GetString("Referenced", null);
			references.Set("Referenced", null);
			// Two segments: the first supplies the new terms, and the second is where they are
			// looked up and inserted.
			using (var lingo = new LingoWindow(mDir, "Open the main window.", "Close the main window and the file menu.")) {
				try {
					IUrl url = new Url(Path.Combine(mDir, "Project.litdb"));
					lingo.Main.TermbaseAdminController.CreateTermbase(url);
					// The Entries grid is opened before any terms exist, so it shows what the
					// upload adds.
					LingoDatabaseGridViewEditor entries = OpenEntries(lingo, url);
					Assert.Equal(0, entries.GridView.RowCount);
					lingo.Main.ActivateEditor(lingo.Editor);
					BaseLingoEditorPaneView pane = lingo.Pane;
					lingo.Select(0);
					// Selects "main window" in the first source segment ("Open the " is 9
					// characters, the term is 11). The Add Terms dialog starts with this
					// selection.
					lingo.Focus(pane.SourceSegmentEditor, 9, 11);
					// Set up before the command because the dialog is modal, so the answer must
					// come from the timer while TryInvoke waits. Terms are one per line and paired
					// by line: main window with Hauptfenster, file menu with Dateimenü.
					WhenShown<AddMultipleTermsDialog>(dlg => {
						Assert.Equal("main window", Find<TextBox>(dlg, "SourceTerms").Text);
						Find<TextBox>(dlg, "SourceTerms").AppendText(Environment.NewLine + "file menu");
						Find<TextBox>(dlg, "TargetTerms").Text = "Hauptfenster" + Environment.NewLine + "Dateimenü";
						((Button)dlg.AcceptButton).PerformClick();
					});
					Assert.True(CommandRouter.TryInvoke(lingo.Editor, this, new ToolsUploadTermbaseTermCommand()));
					Assert.Equal(2, entries.GridView.RowCount);

					var termbasePane = lingo.OpenPane<TermbasePaneView>(new ViewOpenTermbasePaneCommand(), "Termbase");
					lingo.Select(1);
					lingo.Focus(lingo.Pane.TargetSegmentEditor, 0, 0);
					// The lookup runs in the background; WaitFor pumps messages until both rows
					// are in.
					termbasePane.InitiateUpdate();
					LingoWindow.WaitFor(() => termbasePane.Table.RowCount == 2);
					Assert.Equal(new[] { "main window:Hauptfenster", "file menu:Dateimenü" },
						termbasePane.Table.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Source"].Value + ":" + r.Cells["Term"].Value));
					// The context is the sentence the term was taken from.
					Assert.Equal("Open the main window.", termbasePane.Table["Context", 0].Value);

					lingo.Focus(lingo.Pane.TargetSegmentEditor, 0, 0);
					// The current cell chooses which term Retrieve inserts.
					termbasePane.Table.CurrentCell = termbasePane.Table["Term", 0];
					Assert.True(CommandRouter.TryInvoke(termbasePane, this, new EditRetrieveTermbaseTermCommand()));
					// The inserted term takes the place of "main window" in the segment, and the
					// segment table's Translation cell shows the same text.
					Assert.Equal("Close the Hauptfenster and the file menu.", pane.NewTranslation.DisplayString);
					Assert.Equal("Close the Hauptfenster and the file menu.", Convert.ToString(lingo.Editor.TargetSegmentTable["Translation", 1].Value));

					// the inserted term is looked up again: terms are found in either language
					Assert.True(CommandRouter.TryInvoke(termbasePane, this, new ViewRefreshCommand()));
					// Waits until Hauptfenster is listed first, so the rows of the earlier lookup
					// are not taken as the result.
					LingoWindow.WaitFor(() => termbasePane.Table.RowCount > 0 && Convert.ToString(termbasePane.Table["Source", 0].Value) == "Hauptfenster");
					Assert.Equal(new[] { "Hauptfenster:main window", "file menu:Dateimenü" },
						termbasePane.Table.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Source"].Value + ":" + r.Cells["Term"].Value));
				} finally {
					references.Set("Referenced", saved);
				}
			}
		}

		/// <summary>The pane puts a term in place of the whole word when the text has it as one, and the segment keeps its tags.</summary>
		[Fact]
		public void RetrievedTermsReplaceWholeWordsFirstAndKeepTheTags() {
			var references = new Registry(Registry.Shared, "Termbases");
			string saved = references.GetString("Referenced", null);
			references.Set("Referenced", null);
			// "printer" appears in the first segment both inside "printers" and as a whole word
			// inside a g tag. In the second segment it appears only inside "printerless".
			using (var lingo = new LingoWindow(mDir, "Two printers and the <g id=\"1\">printer</g>.", "A printerless desk.")) {
				try {
					IUrl url = new Url(Path.Combine(mDir, "Rules.litdb"));
					lingo.Main.TermbaseAdminController.CreateTermbase(url);
					Add(((TermbaseAdminController)lingo.Main.TermbaseAdminController).GetTermbase(url), "printer", "Drucker");
					var termbasePane = lingo.OpenPane<TermbasePaneView>(new ViewOpenTermbasePaneCommand(), "Termbase");
					// Row 0: the whole word is replaced and "printers" is left alone. Row 1: there
					// is no whole word, so the match inside "printerless" is replaced.
					var expected = new[] { "Two printers and the Drucker.", "A Druckerless desk." };
					foreach (int row in new[] { 0, 1 }) {
						lingo.Select(row);
						lingo.Focus(lingo.Pane.TargetSegmentEditor, 0, 0);
						termbasePane.InitiateUpdate();
						// until the lookup of this segment's text is in
						LingoWindow.WaitFor(() => termbasePane.Table.RowCount == 1 && termbasePane[0].DisplayString == expected[row]);
						// termbasePane[0] gives the segment text with the first row's term
						// applied. It is null-checked because WaitFor can time out with no rows.
						Assert.Equal(expected[row], termbasePane[0] == null ? null : termbasePane[0].DisplayString);
						termbasePane.Table.CurrentCell = termbasePane.Table["Term", 0];
						lingo.Focus(lingo.Pane.TargetSegmentEditor, 0, 0);
						Assert.True(CommandRouter.TryInvoke(termbasePane, this, new EditRetrieveTermbaseTermCommand()));
					}
					// XliffString shows markup. The second row has none. Back on row 0, the term
					// sits inside the g tag, which is kept.
					Assert.Equal("A Druckerless desk.", lingo.Pane.NewTranslation.XliffString);
					lingo.Select(0);
					Assert.Equal("Two printers and the <g id=\"1\">Drucker</g>.", lingo.Pane.NewTranslation.XliffString);
				} finally {
					references.Set("Referenced", saved);
				}
			}
		}

		[Fact]
		public void AddTermsDialogAsksForATermbaseAndForTerms() {
			string warned = null;
			UserAgent.Responder = (m, b) => { warned = m; return DialogResult.OK; };
			// No termbase is chosen, so accepting warns and the dialog stays open.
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
			// Checks every 50 ms. A WinForms timer ticks on the UI thread, also inside a modal
			// dialog's loop, so the callback can answer the dialog while the command that showed
			// it is still waiting.
			var timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) => {
				T dialog = System.Windows.Forms.Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
				if (dialog == null)
					return;
				// Disposed before answering, so a later tick cannot answer the same dialog a
				// second time.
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
				// the search filter is a setting kept between runs
				grid.Registry.Set("Filter", null);
				// Init comes before Open. With the filter cleared, Open lists every entry.
				grid.Init();
				grid.Open(url);
				DataGridViewRow[] rows = grid.GridView.Rows.Cast<DataGridViewRow>().ToArray();
				// The row order is not fixed, so the terms are sorted before comparing.
				Assert.Equal(new[] { "printer", "screen" }, rows.Select(r => r.Cells["Terms_1"].Value).OrderBy(v => v));
				DataGridViewRow printer = rows.Single(r => (string)r.Cells["Terms_1"].Value == "printer");
				// The language columns show a language's full name, not its code.
				Assert.Equal("German", printer.Cells["Language2"].Value);

				grid.GridView.ClearSelection();
				printer.Selected = true;
				// Edit Properties on the selected row opens AddTermDialog. Each line of a terms
				// box is one term, and the grid shows them joined with "; ".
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
				// Deletes the other entry, then adds one. The new row is last, and its term cells
				// take tig/term markup.
				Assert.True(CommandRouter.TryInvoke(grid, this, new EditDeleteCommand()));
				Assert.True(CommandRouter.TryInvoke(grid, this, new EditNewCommand()));
				int added = grid.GridView.RowCount - 1;
				grid.GridView.RunSetOperation(added, "Language1", "en");
				grid.GridView.RunSetOperation(added, "Language2", "de");
				grid.GridView.RunSetOperation(added, "Terms_1", "<tig><term>mouse</term></tig>");
				grid.GridView.RunSetOperation(added, "Terms_2", "<tig><term>Maus</term></tig>");
				Assert.True(grid.Save());

				// The German terms match "druck*", and only the edited entry has them.
				Assert.True(CommandRouter.TryInvoke(grid, this, new ViewSearchFilterCommand(), "druck*"));
				Assert.Equal("printing device", grid.GridView.Rows.Cast<DataGridViewRow>().Single().Cells["Terms_1"].Value);
				// The filter is kept between runs, so it is cleared before the grid closes.
				grid.Registry.Set("Filter", null);
			}
			// Reads back through tb itself: two entries remain (printer edited, mouse added,
			// screen gone), and the edited one now has a date element.
			XmlDocument doc = tb.TermbaseDatabaseWrapper.Search("*");
			Assert.Equal(2, Tbx.TermEntries(doc).Count());
			Assert.Contains("<date>", Tbx.TermEntries(doc).Single(e => e.InnerText.Contains("Drucker")).OuterXml);
			Assert.Empty(mController.SearchInTermbases("the screen"));
			// Lookup of the English text gives the entry's terms; Terms[1] is the second German
			// term added in the dialog.
			Assert.Equal("Druckgerät", tb.Lookup("a printing device").Single().Value.Terms[1].Text);
			Assert.Equal("Maus", tb.Lookup("the mouse").Single().Value.Terms[0].Text);
		}

		/// <summary>Opens a termbase in the Lingo window; its editor's Entries grid.</summary>
		static LingoDatabaseGridViewEditor OpenEntries(LingoWindow lingo, IUrl url) {
			// The grid sits on the Entries page of the termbase editor's properties dialog.
			lingo.Main.OpenEditorForUrl(url);
			var termbaseEditor = (LingoTermbaseDatabaseEditor)lingo.Main.FindContainedEditor(url);
			return ((SearchDialogPage)termbaseEditor.PropertiesDialog.FindPage("Entries")).GridViewEditor;
		}

		/// <summary>
		/// Selects only the row whose first term matches; Single fails the test if there is no such
		/// row or there are several.
		/// </summary>
		static void Select(LingoDatabaseGridViewEditor entries, string term) {
			entries.GridView.ClearSelection();
			entries.GridView.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["Terms_1"].Value == term).Selected = true;
		}

		/// <summary>The Delete key in the Lingo window's termbase editor deletes the selected entry: after Save the termbase no longer holds it.</summary>
		[Fact]
		public void TheDeleteKeyInTheTermbaseEditorDeletesTheEntryOnSave() {
			IUrl url = NewTermbase("Delete");
			Termbase tb = Open(url);
			Add(tb, "printer", "Drucker");
			Add(tb, "screen", "Bildschirm");
			Add(tb, "mouse", "Maus");
			using (var lingo = new LingoWindow(mDir, "x")) {
				LingoDatabaseGridViewEditor entries = OpenEntries(lingo, url);
				Select(entries, "screen");
				// A window message carrying Keys.Delete is sent through the grid's
				// PreProcessMessage, the way a key press arrives, instead of invoking a command.
				Message key = Message.Create(entries.GridView.Handle, 0x100, (IntPtr)Keys.Delete, IntPtr.Zero);
				entries.GridView.PreProcessMessage(ref key);
				// Save through the main window reaches the active termbase editor. After the
				// window closes, a search shows the entry gone.
				Assert.True(CommandRouter.TryInvoke(lingo.Main, this, new FileSaveCommand()));
			}
			Assert.Equal(new[] { "mouse", "printer" }, Tbx.TermEntries(tb.TermbaseDatabaseWrapper.Search("*")).Select(e => e.SelectSingleNode("langSet/tig/term").InnerText).OrderBy(t => t));
		}

		/// <summary>Closing the termbase editor with a deleted entry not saved asks: its title has the "*", Cancel keeps it open, Yes saves (issue 37).</summary>
		[Fact]
		public void ClosingTheTermbaseEditorWithADeletedEntryAsks() {
			IUrl url = NewTermbase("Close");
			Termbase tb = Open(url);
			Add(tb, "printer", "Drucker");
			Add(tb, "screen", "Bildschirm");
			var said = new List<string>();
			DialogResult answer = DialogResult.Cancel;
			using (var lingo = new LingoWindow(mDir, "x")) {
				// Every message is recorded, and the answer is read when asked, so the second
				// close can answer Yes.
				UserAgent.Responder = (m, b) => { said.Add(m); return answer; };
				LingoDatabaseGridViewEditor entries = OpenEntries(lingo, url);
				var termbaseEditor = lingo.Main.FindContainedEditor(url);
				Select(entries, "screen");
				Assert.True(CommandRouter.TryInvoke(entries, this, new EditDeleteCommand()));
				// The "*" on the title marks unsaved changes.
				Assert.EndsWith("*", termbaseEditor.Title);
				Assert.True(CommandRouter.TryInvoke(lingo.Main, this, new FileCloseCommand()));
				Assert.Contains(said, m => m.StartsWith("Save changes"));
				// With Cancel, the same editor is still open.
				Assert.Same(termbaseEditor, lingo.Main.FindContainedEditor(url));
				answer = DialogResult.Yes;
				Assert.True(CommandRouter.TryInvoke(lingo.Main, this, new FileCloseCommand()));
				Assert.Null(lingo.Main.FindContainedEditor(url));
			}
			Assert.Equal("printer", Tbx.TermEntries(tb.TermbaseDatabaseWrapper.Search("*")).Single().SelectSingleNode("langSet/tig/term").InnerText);
		}

		/// <summary>A reload of the termbase editor (as after Add New Term) drops its edits and its undo history: Undo has nothing from before it (issue 47).</summary>
		[Fact]
		public void AfterAReloadOfTheTermbaseEditorUndoHasNothingFromBeforeIt() {
			IUrl url = NewTermbase("Reload");
			Add(Open(url), "rake", "Rechen");
			using (var lingo = new LingoWindow(mDir, "x")) {
				LingoDatabaseGridViewEditor entries = OpenEntries(lingo, url);
				Select(entries, "rake");
				WhenShown<AddTermDialog>(dlg => {
					Find<TextBox>(dlg, "Terms1").Text = "garden rake";
					((Button)dlg.AcceptButton).PerformClick();
				});
				Assert.True(CommandRouter.TryInvoke(entries, this, new TELTATRO.FileBrowserKit.EditPropertiesCommand()));
				// The term edit can be undone before the reload.
				Assert.True(CommandRouter.QueryState(lingo.Main, null, new EditUndoCommand(), null, false).Enabled);
				Assert.True(CommandRouter.TryInvoke(lingo.Main.FindContainedEditor(url), this, new FileReloadCommand()));
				// Reload brings back the saved term and empties the undo history.
				Assert.Equal("rake", entries.GridView["Terms_1", 0].Value);
				Assert.False(CommandRouter.QueryState(lingo.Main, null, new EditUndoCommand(), null, false).Enabled);
			}
		}

		/// <summary>Undo of an Edit Term puts the entry back in the grid, in the dialog and in what Save writes; Redo does the edit again.</summary>
		[Fact]
		public void UndoOfAnEditTermLeavesTheEntryAsBeforeOnSave() {
			IUrl url = NewTermbase("Undo");
			Termbase tb = Open(url);
			Add(tb, "board", "Brett");
			Add(tb, "knife", "Messer");
			using (var lingo = new LingoWindow(mDir, "x")) {
				LingoDatabaseGridViewEditor entries = OpenEntries(lingo, url);
				// Selects the row and opens its dialog, records the first term shown, then sets a
				// new term and accepts, or cancels when to is null. The returned text is how the
				// test reads the entry's current state.
				Func<string, string, string> edit = (term, to) => {
					Select(entries, term);
					string shown = null;
					WhenShown<AddTermDialog>(dlg => {
						shown = Find<TextBox>(dlg, "Terms1").Text;
						Find<TextBox>(dlg, "Terms1").Text = to ?? shown;
						((Button)(to == null ? dlg.CancelButton : dlg.AcceptButton)).PerformClick();
					});
					Assert.True(CommandRouter.TryInvoke(entries, this, new TELTATRO.FileBrowserKit.EditPropertiesCommand()));
					return shown;
				};
				edit("board", "cutting board");
				Assert.True(CommandRouter.TryInvoke(lingo.Main, this, new EditUndoCommand()));
				// After Undo the dialog shows the old term. Redo brings the edit back, and a
				// second Undo removes it, so Save writes "board" together with the knife edit.
				Assert.Equal("board", edit("board", null));
				Assert.True(CommandRouter.TryInvoke(lingo.Main, this, new EditRedoCommand()));
				Assert.Equal("cutting board", edit("cutting board", null));
				Assert.True(CommandRouter.TryInvoke(lingo.Main, this, new EditUndoCommand()));
				edit("knife", "kitchen knife");
				Assert.True(CommandRouter.TryInvoke(lingo.Main, this, new FileSaveCommand()));
			}
			Assert.Equal(new[] { "board", "kitchen knife" }, Tbx.TermEntries(tb.TermbaseDatabaseWrapper.Search("*")).Select(e => e.SelectSingleNode("langSet/tig/term").InnerText).OrderBy(t => t));
		}

		/// <summary>In an Entries grid sorted by Terms 1, Edit Term and Delete change the entry of the row chosen, and so do their Undo and Redo after another sort (issue 47).</summary>
		[Fact]
		public void EditTermAndDeleteInASortedGridChangeTheChosenEntry() {
			IUrl url = NewTermbase("Sorted");
			Termbase tb = Open(url);
			Add(tb, "basket", "Korb");
			Add(tb, "ladder", "Leiter");
			Add(tb, "pear", "Birne");
			Add(tb, "board", "Brett");
			using (var lingo = new LingoWindow(mDir, "x")) {
				LingoDatabaseGridViewEditor entries = OpenEntries(lingo, url);
				// A descending sort before each Undo and Redo moves the rows. The test checks that
				// the commands act on their entries, not on the rows now at those positions.
				Action<System.ComponentModel.ListSortDirection> sort = d => entries.GridView.Sort(entries.GridView.Columns["Terms_1"], d);
				sort(System.ComponentModel.ListSortDirection.Ascending);
				Select(entries, "ladder");
				WhenShown<AddTermDialog>(dlg => {
					Find<TextBox>(dlg, "Terms1").Text = "step " + Find<TextBox>(dlg, "Terms1").Text;
					((Button)dlg.AcceptButton).PerformClick();
				});
				Assert.True(CommandRouter.TryInvoke(entries, this, new TELTATRO.FileBrowserKit.EditPropertiesCommand()));
				Select(entries, "board");
				Assert.True(CommandRouter.TryInvoke(entries, this, new EditDeleteCommand()));
				// Undo the delete, undo the edit, redo the edit, redo the delete: both changes end
				// up applied.
				foreach (Command command in new Command[] { new EditUndoCommand(), new EditUndoCommand(), new EditRedoCommand(), new EditRedoCommand() }) {
					sort(System.ComponentModel.ListSortDirection.Descending);
					Assert.True(CommandRouter.TryInvoke(lingo.Main, this, command));
				}
				Assert.True(CommandRouter.TryInvoke(lingo.Main, this, new FileSaveCommand()));
			}
			// Each entry's terms are joined in document order. "board" is gone and "ladder" has
			// become "step ladder".
			Assert.Equal(new[] { "basket:Korb", "pear:Birne", "step ladder:Leiter" }, Tbx.TermEntries(tb.TermbaseDatabaseWrapper.Search("*"))
				.Select(e => string.Join(":", e.SelectNodes("langSet/tig/term").Cast<XmlNode>().Select(t => t.InnerText))).OrderBy(t => t));
		}

		/// <summary>
		/// Exports to TBX-Basic and imports into an empty termbase. The toolbar's German and French
		/// terms share one entry, so two entries come out, and both Export and Import return that
		/// count. A file that is not TBX is refused with ApplicationException.
		/// </summary>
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
			// Lookup ignores case and returns the terms in the other languages, in entry order.
			var terms = copy.Lookup("The Toolbar").Single().Value.Terms;
			Assert.Equal(new[] { "de:Symbolleiste", "fr:barre d'outils" }, terms.Select(t => t.Language + ":" + t.Text));
			// Looking up the German term gives the English term first, with its context.
			Assert.Equal("Show the toolbar.", copy.Lookup("die Symbolleiste").Single().Value.Terms[0].Context);
			// The summary lists the other languages by full name with their terms, separated by
			// '|'; the en term is left out.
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
			// Hits come longest first. "FILE menu" matches "File Menu" in any case, and "file"
			// also matches inside "files".
			var hits = mController.SearchInTermbases("Open the FILE menu of the files.").ToList();
			Assert.Equal(new[] { "File Menu", "file" }, hits.Select(h => h.Key));
			Assert.Equal("Dateimenü", hits[0].Value.Terms.Single().Text);
			// Terms are found inside words: "file" in "profiles".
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

		/// <summary>
		/// Created termbases are searched in creation order. Creating over an existing file throws,
		/// and adding a missing file returns false. Adding one already referenced returns true
		/// without making a duplicate. Removing and re-adding a termbase moves it to the end, and a
		/// referenced file deleted from disk is skipped in searches.
		/// </summary>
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
				// Command state follows the shared Referenced setting when it is queried: disabled
				// with no termbase referenced, enabled once one is.
				Assert.False(CommandRouter.QueryState(mdi, null, new ToolsQuickAddTermbaseTermsCommand(), null, false).Enabled);
				references.Set("Referenced", NewTermbase("Main").ToString());
				Assert.True(CommandRouter.QueryState(mdi, null, new ToolsUploadTermbaseTermCommand(), null, false).Enabled);
			} finally {
				references.Set("Referenced", saved);
				mdi.Dispose();
			}
		}
	}

	/// <summary>
	/// The Lingo window (shown) on a project of one text file whose XLIFF holds the segments, English
	/// to German, with the file open in its Lingo editor.
	/// </summary>
	sealed class LingoWindow : IDisposable {
		/// <summary>
		/// A fixed size that gives the editor's panes room to lay out.
		/// </summary>
		readonly Form mForm = new Form { Width = 1100, Height = 700 };
		/// <summary>
		/// The context that was current before construction; Dispose puts it back.
		/// </summary>
		readonly System.Threading.SynchronizationContext mSynchronizationContext;
		public readonly LingoMdiEditor Main = new LingoMdiEditor();
		public readonly LingoEditor Editor;

		/// <summary>
		/// Writes a one-file project into folder/P.lingo. Each string becomes a trans-unit with ids
		/// counted from 1 and no target, and segmentCount is the number of strings. The strings go
		/// in unescaped, so they can carry inline markup such as g tags.
		/// </summary>
		public LingoWindow(string folder, params string[] segments) {
			string dir = Path.Combine(folder, "P.lingo");
			Directory.CreateDirectory(Path.Combine(dir, "Source"));
			Directory.CreateDirectory(Path.Combine(dir, "Target"));
			File.WriteAllText(Path.Combine(dir, "Source", "a.txt"), "x");
			File.WriteAllText(Path.Combine(dir, "Target", "a.txt"), "x");
			string units = string.Concat(segments.Select((text, i) => "<trans-unit id=\"" + (i + 1) + "\"><source>" + text + "</source></trans-unit>"));
			File.WriteAllText(Path.Combine(dir, "Target", "a.txt.xlf"), "<?xml version=\"1.0\"?><xliff version=\"1.2\" xmlns=\"urn:oasis:names:tc:xliff:document:1.2\">"
				+ "<file original=\"a.txt\" source-language=\"en\" target-language=\"de\" datatype=\"plaintext\"><body>" + units + "</body></file></xliff>");
			File.WriteAllText(Path.Combine(dir, "P.liproj"), "<LingoProject xml:lang='de' SourceLanguage='en'><ProjectFile Source='Source/a.txt' Target='Target/a.txt' segmentCount='"
				+ segments.Length + "'/></LingoProject>");
			mSynchronizationContext = System.Threading.SynchronizationContext.Current;
			Main.Dock = DockStyle.Fill;
			mForm.Controls.Add(Main);
			mForm.Show();
			// background lookups report back to this thread, which the test pumps, through its window
			// (Mono's WindowsFormsSynchronizationContext posts to the thread that first made one)
			System.Threading.SynchronizationContext.SetSynchronizationContext(new WindowContext(mForm));
			// Opens the project first, then the target file; the file's editor is the one
			// LingoEditor among those contained.
			Main.OpenEditorForUrl(new Url(Path.Combine(dir, "P.liproj")));
			Main.OpenEditorForUrl(new Url(Path.Combine(dir, "Target", "a.txt")));
			Editor = (LingoEditor)Main.ContainedEditors.Single(e => e is LingoEditor);
		}

		/// <summary>
		/// Looked up on every call, as the first pane view found anywhere under the editor.
		/// </summary>
		public BaseLingoEditorPaneView Pane {
			get { return All(Editor).OfType<BaseLingoEditorPaneView>().First(); }
		}

		/// <summary>
		/// Depth-first, each parent before its children.
		/// </summary>
		static IEnumerable<Control> All(Control c) {
			foreach (Control child in c.Controls) {
				yield return child;
				foreach (Control d in All(child))
					yield return d;
			}
		}

		/// <summary>
		/// Makes that row the only selected row in the source table.
		/// </summary>
		public void Select(int row) {
			Editor.SourceSegmentTable.ClearSelection();
			Editor.SourceSegmentTable.Rows[row].Selected = true;
		}

		/// <summary>Opens a pane through the main window's command; its view.</summary>
		public T OpenPane<T>(Command command, string name) where T : class {
			// Asserts that the command ran, then casts the pane view registered under that name;
			// the cast throws if the view is of another type.
			Assert.True(CommandRouter.TryInvoke(Main, Main, command));
			return (T)Main.FindPaneView(name);
		}

		/// <summary>The box focused with that text selected, as the user clicks and drags there.</summary>
		public void Focus(XmlControlTextEditor segmentBox, int start, int length) {
			// Activates the form first so the box can take focus. DoEvents lets the focus and
			// selection events reach the editors before the caller goes on.
			mForm.Activate();
			BoxView box = segmentBox.TextControl.BoxView;
			box.Focus();
			box.SelectText(start, length);
			System.Windows.Forms.Application.DoEvents();
		}

		/// <summary>Lets the window work (background lookups) until done, at most half a minute.</summary>
		public static void WaitFor(Func<bool> done) {
			// Returns either way; callers assert afterwards, so a timeout shows up as a failed
			// assertion.
			DateTime end = DateTime.Now.AddSeconds(30);
			while (!done() && DateTime.Now < end) {
				System.Windows.Forms.Application.DoEvents();
				System.Threading.Thread.Sleep(20);
			}
		}

		public void Dispose() {
			// Clears any responder a test left installed, disposes the window, then restores the
			// thread's earlier context.
			UserAgent.Responder = null;
			mForm.Dispose();
			System.Threading.SynchronizationContext.SetSynchronizationContext(mSynchronizationContext);
		}

		/// <summary>
		/// Posts each callback to the window's thread with BeginInvoke. Send is not overridden, so
		/// it runs the callback on the calling thread, as the base class does.
		/// </summary>
		sealed class WindowContext : System.Threading.SynchronizationContext {
			readonly Control mWindow;
			public WindowContext(Control window) { mWindow = window; }
			public override void Post(System.Threading.SendOrPostCallback d, object state) {
				try {
					mWindow.BeginInvoke(d, new[] { state });
				} catch (InvalidOperationException) {
					// the test is over and its window gone: nothing waits for the report
				}
			}
		}
	}
}
