/*
 * Exercises a translation memory end to end: pairs go in through BatchUploadController or a
 * project upload, come back out as exact or fuzzy suggestions, travel through TMX export and
 * import, and are edited in the database editor and the editor panes. Each test gets its own temp
 * directory, and every memory opened through Memory is closed and the directory removed in
 * Dispose. The UI tests share two process-wide settings. They replace UserAgent.Responder to
 * answer dialogs and change the "TranslationMemory" entry of Registry.Shared. Both are put back in
 * finally blocks so that one test's answers and memory do not leak into the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoMdiEditorKit;
using TELTATRO.LingoControlsKit;
using TELTATRO.LingoDatabaseEditorKit;
using TELTATRO.GridViewEditorKit;
using TELTATRO.LingoProjectKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.XmlEditorKit;
using Xunit;

namespace Tests {
	/// <summary>
	/// xUnit runs the tests of one collection one at a time, which these tests need because they
	/// swap the shared Responder and registry entry.
	/// </summary>
	[Collection("UI")]
	public class TranslationMemoryTests : IDisposable {
		/// <summary>
		/// xUnit makes a new instance per test, so each test gets its own directory; the "N" format
		/// gives 32 hex digits with no hyphens.
		/// </summary>
		readonly string mDir = Path.Combine(Path.GetTempPath(), "tmtest" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Memories opened by Memory, closed in Dispose before the recursive delete so no memory is
		/// still open while its file is removed.
		/// </summary>
		readonly List<LingoTranslationMemoryController> mOpen = new List<LingoTranslationMemoryController>();

		public TranslationMemoryTests() {
			Directory.CreateDirectory(mDir);
		}

		public void Dispose() {
			foreach (var tm in mOpen)
				tm.Close();
			Directory.Delete(mDir, true);
		}

		/// <summary>
		/// Creates or opens name.lidb in the test directory; calling it again with the same name
		/// reopens that file with a second controller, and both are closed in Dispose.
		/// </summary>
		LingoTranslationMemoryController Memory(string name) {
			var tm = (LingoTranslationMemoryController)TranslationMemoryController.Create(new Url(Path.Combine(mDir, name + ".lidb")));
			Assert.NotNull(tm);
			mOpen.Add(tm);
			return tm;
		}

		/// <summary>
		/// Parses XLIFF inline markup such as g and x tags, used here for sources and targets
		/// alike.
		/// </summary>
		static ITokenizedString T(string xliff) {
			return TokenizedString.CreateFromXliff(xliff);
		}

		/// <summary>
		/// The row number is the key under which the uploader reports this pair's outcome in
		/// Results.
		/// </summary>
		static ITranslationSuggestion Pair(string source, string target, int row) {
			return new TranslationSuggestion(T(source), T(target), row);
		}

		/// <summary>
		/// Always uploads as en to de; mode decides what happens when a source is already stored,
		/// and the uploader is returned so its counts and Results can be checked.
		/// </summary>
		BatchUploadController Upload(ITranslationMemoryController tm, OverwriteMode mode, params ITranslationSuggestion[] pairs) {
			var uploader = new BatchUploadController("en", "de", tm, mode);
			uploader.TranslationsToUpload = pairs;
			uploader.Upload();
			return uploader;
		}

		[Fact]
		public void UploadedPairsGiveExactAndFuzzySuggestionsForNewSegments() {
			var tm = Memory("file");
			var up = Upload(tm, OverwriteMode.Default,
				Pair("Open the <g id=\"1\">File</g> menu.", "Öffnen Sie das Menü <g id=\"1\">Datei</g>.", 0),
				Pair("Click Save to keep your changes.", "Klicken Sie auf Speichern, um die Änderungen zu behalten.", 1),
				Pair("Close the window.", "Schließen Sie das Fenster.", 2));
			// All three sources are new to an empty memory, so all three count as new.
			Assert.Equal(3, up.NewCount);
			// Results is keyed by the row numbers given to Pair, not by position.
			Assert.Equal(new[] { 0, 1, 2 }, up.Results.Keys.OrderBy(k => k));

			// The same source with its markup is an exact match at rank 100, and the stored target
			// keeps its g tag in XliffString.
			var exact = tm.Suggest("en", T("Open the <g id=\"1\">File</g> menu."), "de");
			Assert.Equal(100, exact[0].Rank);
			Assert.Equal("Öffnen Sie das Menü <g id=\"1\">Datei</g>.", exact[0].TargetSegment.XliffString);

			// A new segment close to an uploaded one, through the editor's background worker.
			var worker = new SuggestionBackgroundWorker(tm, 7, "en", T("Click Save to keep all your changes."), "de");
			// The worker finishes on another thread; the completed handler stores its results and
			// signals this event.
			var done = new System.Threading.ManualResetEvent(false);
			IList<ITranslationSuggestion> results = null;
			worker.RunWorkerCompleted += (s, e) => { results = worker.Results; done.Set(); };
			worker.RunWorkerAsync();
			// RunWorkerCompleted is raised through the calling thread's synchronization context,
			// so the message queue is pumped every 10 ms; a plain blocking wait could keep that
			// event from running.
			while (!done.WaitOne(10))
				System.Windows.Forms.Application.DoEvents();
			Assert.Single(results);
			// Only the close entry qualifies, with a rank below 100 because the text differs, and
			// at least the threshold because it was returned at all.
			Assert.InRange(results[0].Rank, tm.SuggestionThreshold, 99);
			Assert.Equal("Klicken Sie auf Speichern, um die Änderungen zu behalten.", results[0].TargetSegment.DisplayString);

			// Text not near any entry falls below the threshold and yields an empty list.
			Assert.Empty(tm.Suggest("en", T("Something else entirely."), "de"));
			// The source is stored, but no entry has French on either side, so nothing is
			// returned.
			Assert.Empty(tm.Suggest("en", T("Close the window."), "fr"));
		}

		[Fact]
		public void UploadKeepsReplacesOrCorrectsByMode() {
			var tm = Memory("modes");
			Upload(tm, OverwriteMode.Default, Pair("Yes", "Ja", 0), Pair("<g id=\"1\">Bold</g> text", "<g id=\"1\">Fetter</g> Text", 1));

			// Row 4 repeats a stored pair and is a Duplicate. Row 5 gives a stored source a new
			// target and is a Conflict. Row 6 is the stored tagged pair without its tags and is
			// Corrected.
			var again = Upload(tm, OverwriteMode.Default, Pair("Yes", "Ja", 4), Pair("Yes", "Jawohl", 5), Pair("Bold text", "Fetter Text", 6));
			Assert.Equal(UploadStatus.Duplicate, again.Results[4].Status);
			Assert.Equal(UploadStatus.Conflict, again.Results[5].Status);
			// Under Default a conflict keeps the stored target, reported here as the memory's
			// segment.
			Assert.Equal("Ja", again.Results[5].TranslationMemorySegment.DisplayString);
			Assert.Equal(UploadStatus.Corrected, again.Results[6].Status);
			// The duplicate and the conflict both leave the memory unchanged, so the count is 2.
			Assert.Equal(2, again.UnchangedCount);
			Assert.Equal(1, again.CorrectedCount);
			Assert.Equal("Ja", tm.Suggest("en", T("Yes"), "de")[0].TargetSegment.DisplayString);
			// The correction replaced the tagged entry, so its XliffString now has no g tags.
			Assert.Equal("Fetter Text", tm.Suggest("en", T("Bold text"), "de")[0].TargetSegment.XliffString);

			// Force resolves the same conflict by replacing the stored target; UploadInfo carries
			// this one-pair upload's status.
			var forced = Upload(tm, OverwriteMode.Force, Pair("Yes", "Jawohl", 100));
			Assert.Equal(UploadStatus.Replaced, forced.UploadInfo.Status);
			Assert.Equal(1, forced.UpdatedCount);
			// Single proves the target was replaced rather than a second entry added.
			Assert.Equal("Jawohl", tm.Suggest("en", T("Yes"), "de").Single().TargetSegment.DisplayString);

			// ShowDialog asks the user through Responder: No keeps the conflict, Yes replaces
			// "Jawohl" with "Ja".
			UserAgent.Responder = (m, b) => DialogResult.No;
			try {
				Assert.Equal(UploadStatus.Conflict, Upload(tm, OverwriteMode.ShowDialog, Pair("Yes", "Ja", 0)).UploadInfo.Status);
				UserAgent.Responder = (m, b) => DialogResult.Yes;
				Assert.Equal(UploadStatus.Replaced, Upload(tm, OverwriteMode.ShowDialog, Pair("Yes", "Ja", 0)).UploadInfo.Status);
			} finally {
				// Reset so a later test cannot receive this test's answer.
				UserAgent.Responder = null;
			}

			// Removes the entry stored as "Yes"/"Ja" by the accepted replacement above, after
			// which no suggestion remains.
			tm.Delete(new[] { Pair("Yes", "Ja", 100) });
			Assert.Empty(tm.Suggest("en", T("Yes"), "de"));
		}

		[Fact]
		public void MatchesRankBestFirstAndServeTheirLanguagePairEitherWay() {
			// MatchSegment returns the score suggestions are ranked by, 100 for identical text.
			var fm = new FuzzyMatcher();
			Assert.Equal(100, fm.MatchSegment(T("Save the file."), T("Save the file.")));
			// A markup difference alone costs some points but stays between 80 and 99.
			Assert.InRange(fm.MatchSegment(T("Save the <g id=\"1\">file</g>."), T("Save the file.")), 80, 99);
			// One changed word scores higher than a changed word plus an inserted one.
			Assert.True(fm.MatchSegment(T("Save the file."), T("Save the files.")) > fm.MatchSegment(T("Save the file."), T("Save all the files.")));
			Assert.True(fm.MatchSegment(T("Save the file."), T("Print a page.")) < 50);

			var tm = (LingoTranslationMemoryController)Memory("pairs");
			// Lowered to 60 so all three related entries pass and their order can be checked.
			tm.SuggestionThreshold = 60;
			Upload(tm, OverwriteMode.Default, Pair("Save all the files.", "Alle Dateien speichern.", 0), Pair("Save the files.", "Die Dateien speichern.", 1), Pair("Save the file.", "Die Datei speichern.", 2));
			// Best match first; "EN" finds entries stored under "en", so language codes are
			// compared without case.
			Assert.Equal(new[] { "Die Datei speichern.", "Die Dateien speichern.", "Alle Dateien speichern." },
				tm.Suggest("EN", T("Save the file."), "de").Select(s => s.TargetSegment.DisplayString));

			// An entry stored en-de answers de-en too, with its sides turned.
			var back = tm.Suggest("de", T("Die Datei speichern."), "en");
			// The target side of the stored pair is returned as the suggestion, and it matches
			// exactly.
			Assert.Equal("Save the file.", back[0].TargetSegment.DisplayString);
			Assert.Equal(100, back[0].Rank);

			// The initializer sets the pairs before Upload runs; this pair goes in under fr to de.
			var fr = new BatchUploadController("fr", "de", tm, OverwriteMode.Default) { TranslationsToUpload = new[] { Pair("Enregistrer", "Speichern", 0) } };
			fr.Upload();
			// Each language pair appears once, listed here in the order the entries were added.
			Assert.Equal(new[] { new LanguagePair("en", "de"), new LanguagePair("fr", "de") }, tm.GetLanguagePairs());
			// LanguagePair equality ignores case on both sides.
			Assert.Equal(new LanguagePair("EN", "de"), new LanguagePair("en", "DE"));
		}

		[Fact]
		public void ExportedTmxImportsIntoANewMemoryWithTheSameEntries() {
			var tm = Memory("source");
			// An ampersand and both x and g tags check that export and import keep escaping and
			// markup.
			Upload(tm, OverwriteMode.Default,
				Pair("Press <x id=\"1\"/> to start & go.", "Drücken Sie <x id=\"1\"/>, um zu starten & los.", 0),
				Pair("<g id=\"1\">Warning:</g> hot <g id=\"2\">surface</g>", "<g id=\"1\">Warnung:</g> heiße <g id=\"2\">Oberfläche</g>", 1));
			// A third entry under de to fr, so the export must cover more than one language pair.
			new BatchUploadController("de", "fr", tm, OverwriteMode.Default) { TranslationsToUpload = new[] { Pair("Ende", "Fin", 0) } }.Upload();

			IUrl file = new Url(Path.Combine(mDir, "out.tmx"));
			// ExportTmx returns the number of units written, 3 across both language pairs.
			Assert.Equal(3, tm.ExportTmx(file));
			var tmx = new XmlDocument();
			tmx.Load(file.ToFileSystemPath());
			Assert.Equal("tmx", tmx.DocumentElement.Name);
			// Every unit carries at least one tuv with a seg.
			Assert.Equal(3, tmx.SelectNodes("/tmx/body/tu[tuv/seg]").Count);

			var copy = Memory("copy");
			// ImportTmx likewise returns the number of units it read.
			Assert.Equal(3, copy.ImportTmx(file));
			// Fingerprints each tu by source language, creation date and inner XML, sorted so
			// storage order doesn't matter; equal lists mean the import kept dates and content.
			Func<LingoTranslationMemoryController, string[]> entries = m => {
				var w = (LingoTranslationMemoryDatabaseWrapper)m.DatabaseWrapper;
				return w.Search("*").SelectNodes("//tu").Cast<XmlElement>()
					.Select(tu => tu.GetAttribute("srclang") + tu.GetAttribute("creationdate") + tu.InnerXml).OrderBy(s => s).ToArray();
			};
			Assert.Equal(entries(tm), entries(copy));
			// The imported entry still matches its tagged, escaped source exactly.
			Assert.Equal(100, copy.Suggest("en", T("Press <x id=\"1\"/> to start & go."), "de")[0].Rank);
		}

		[Fact]
		public void DatabaseSearchPagesAndFilters() {
			var tm = Memory("edit");
			Upload(tm, OverwriteMode.Default, Pair("One", "Eins", 0), Pair("Two", "Zwei", 1), Pair("Three", "Drei", 2));
			// A second controller on the same file; it is not in the list Dispose closes, so the
			// finally below closes it.
			var w = (LingoTranslationMemoryDatabaseWrapper)TranslationMemoryController.Create(tm.ConnectionUrl).DatabaseWrapper;
			// With this set, Search also stores the number of all matches in LastFullCount, not
			// just those on the returned page.
			w.ComputeFullCount = true;
			try {
				// Filter "*", en to de, starting at 1 and taking 1: of One, Two and Three the page
				// holds only "Two", so the start is zero-based.
				XmlDocument page = w.Search("*", "en", "de", 1, 1);
				Assert.Equal(3, w.LastFullCount);
				XmlElement tu = (XmlElement)page.SelectSingleNode("/*/body/tu");
				Assert.Equal("Two", new TranslationUnit(tu)[0].TokenizedString.DisplayString);
				// "wei" occurs only in the target "Zwei", so target text is searched too, and the
				// full count drops to 1.
				Assert.Single(w.Search("wei", null, null, 0, 10).SelectNodes("//tu").Cast<XmlNode>());
				Assert.Equal(1, w.LastFullCount);
			} finally {
				w.Close();
			}
		}

		/// <summary>A project whose two targets are XLIFF files, each unit's target given (null: not translated yet).</summary>
		LingoProject Project(params string[][] files) {
			return Project("P", files);
		}

		/// <summary>
		/// Each array alternates source and target for one XLIFF file; a null target writes a unit
		/// with no target element.
		/// </summary>
		LingoProject Project(string name, params string[][] files) {
			string dir = Path.Combine(mDir, name + ".lingo");
			Directory.CreateDirectory(Path.Combine(dir, "Target"));
			string list = "";
			for (int f = 0; f < files.Length; f++) {
				string units = "";
				// The loop stops at i + 1 < Length, so a trailing unpaired source is skipped; unit
				// ids are the even indexes 0, 2, 4.
				for (int i = 0; i + 1 < files[f].Length; i += 2)
					units += string.Format("<trans-unit id=\"{0}\"><source>{1}</source>{2}</trans-unit>", i, files[f][i], files[f][i + 1] == null ? "" : "<target>" + files[f][i + 1] + "</target>");
				// Each file is written as Target/f{n}.txt.xlf with source language en and target
				// de, which the uploads below depend on.
				File.WriteAllText(Path.Combine(dir, "Target", "f" + f + ".txt.xlf"), "<xliff version=\"1.2\" xmlns=\"urn:oasis:names:tc:xliff:document:1.2\"><file original=\"f.txt\" source-language=\"en\" target-language=\"de\" datatype=\"plaintext\"><body>" + units + "</body></file></xliff>");
				list += string.Format("<ProjectFile Source='Source/f{0}.txt' Target='Target/f{0}.txt.xlf' segmentCount='1'/>", f);
			}
			// The project file lists every target file, with xml:lang as the target language and
			// SourceLanguage as the source.
			File.WriteAllText(Path.Combine(dir, name + ".liproj"), "<LingoProject xml:lang='de' SourceLanguage='en'>" + list + "</LingoProject>");
			return LingoProject.Create(new Url(Path.Combine(dir, name + ".liproj")));
		}

		[Fact]
		public void ProjectOrChosenFilesUploadTheirTranslatedPairs() {
			var tm = Memory("project");
			LingoProject project = Project(
				new[] { "Open the <g id=\"1\">file</g>.", "Öffnen Sie die <g id=\"1\">Datei</g>.", "Not yet.", null, "Same", "Same" },
				new[] { "Close it.", "Schließen Sie es." });
			// A file list limits the upload to those files; here only the second file with "Close
			// it." is chosen.
			var chosen = new SelectionUploadController(project, tm, new[] { project.CollectFiles().Last() });
			chosen.Process();
			Assert.Equal(1, chosen.UploadedTranslations);
			// The first file was not chosen, so its pair is not in the memory yet.
			Assert.Empty(tm.Suggest("en", T("Open the <g id=\"1\">file</g>."), "de"));

			// A null file list uploads every file of the project.
			var all = new SelectionUploadController(project, tm, null);
			all.Process();
			// Only "Open the file." is new: "Not yet." has no target, "Same" is the same text on
			// both sides, and "Close it." is already stored.
			Assert.Equal(1, all.UploadedTranslations);
			Assert.Equal("Öffnen Sie die <g id=\"1\">Datei</g>.", tm.Suggest("en", T("Open the <g id=\"1\">file</g>."), "de")[0].TargetSegment.XliffString);
			Assert.Empty(tm.Suggest("en", T("Not yet."), "de"));
			Assert.Empty(tm.Suggest("en", T("Same"), "de"));
		}

		/// <summary>
		/// Upload Entire Project, and Upload this file in the topic's editor, store the translated segments of a topic, not those still
		/// a copy of their source's text (as the indented one, whose image's alt text alone is translated).
		/// </summary>
		[Fact]
		public void TopicUploadsStoreTheTranslatedSegmentsOnly() {
			string dir = Path.Combine(mDir, "T.lingo");
			// Two segments per topic: {0} fills the first, and {1} is an image's alt text in the
			// second, which begins with a line break and indent before "Close it.".
			string topic = "<html xmlns:MadCap='" + TELTATRO.XmlKit.XmlDocumentWrapper.MadCapURI + "'><body><p><MadCap:segment>{0}</MadCap:segment> <MadCap:segment>\n  <img alt='{1}'/> Close it.</MadCap:segment></p></body></html>";
			Directory.CreateDirectory(Path.Combine(dir, "Source"));
			Directory.CreateDirectory(Path.Combine(dir, "Target"));
			File.WriteAllText(Path.Combine(dir, "Source", "t.htm"), string.Format(topic, "Open the <b>file</b>.", "Door"));
			// In the target only the first segment's text and the alt text are translated; "Close
			// it." stays in English.
			File.WriteAllText(Path.Combine(dir, "Target", "t.htm"), string.Format(topic, "Öffnen Sie die <b>Datei</b>.", "Tür"));
			File.WriteAllText(Path.Combine(dir, "T.liproj"), "<LingoProject xml:lang='de' SourceLanguage='en'><ProjectFile Source='Source/t.htm' Target='Target/t.htm' segmentCount='2'/></LingoProject>");
			Action<ITranslationMemoryController> translatedOnly = tm => {
				// Built from HTML-style tags rather than XLIFF; DisplayString drops the b tags.
				Assert.Equal("Öffnen Sie die Datei.", tm.Suggest("en", TokenizedString.CreateFromTagged("Open the <b>file</b>."), "de")[0].TargetSegment.DisplayString);
				Assert.Empty(tm.Suggest("en", T("Close it."), "de"));
			};
			var project = Memory("project");
			var upload = new SelectionUploadController(LingoProject.Create(new Url(Path.Combine(dir, "T.liproj"))), project, null);
			upload.Process();
			Assert.Equal(2, upload.UploadedTranslations);
			translatedOnly(project);

			// Saved so the main window's memory setting can be restored afterwards.
			string kept = Registry.Shared.GetString("TranslationMemory", null);
			var main = new LingoMdiEditor();
			var form = new Form();
			// OK answers any message the editor shows during the upload.
			UserAgent.Responder = (m, b) => DialogResult.OK;
			try {
				main.Dock = DockStyle.Fill;
				form.Controls.Add(main);
				form.Show();
				// Attaches a different memory file from the one filled above, so the editor's
				// upload is checked on its own.
				Assert.True(main.AttachTranslationMemory(new Url(Path.Combine(mDir, "file.lidb"))));
				// The project is opened before its topic so the topic opens as part of that
				// project.
				main.OpenEditorForUrl(new Url(Path.Combine(dir, "T.liproj")));
				main.OpenEditorForUrl(new Url(Path.Combine(dir, "Target", "t.htm")));
				var editor = main.ContainedEditors.OfType<TELTATRO.LingoEditorKit.LingoEditor>().Single();
				// Routes the upload command to the topic's editor and checks the result with the
				// same test as the project upload.
				Assert.True(CommandRouter.TryInvoke(editor, this, new ToolsUploadAllStringsCommand()));
				translatedOnly(main.TranslationMemory);
			} finally {
				((LingoTranslationMemoryController)main.TranslationMemory).Close();
				form.Dispose();
				UserAgent.Responder = null;
				Registry.Shared.Set("TranslationMemory", kept);
			}
		}

		/// <summary>Edit > Retrieve Suggestion, which gives no row, puts the selected suggestion into the translation.</summary>
		[Fact]
		public void RetrieveSuggestionFromTheMenuTakesTheSelectedSuggestion() {
			var tm = Memory("retrieve");
			Upload(tm, OverwriteMode.Default, Pair("Open the file.", "Öffnen Sie die Datei.", 0));
			string kept = Registry.Shared.GetString("TranslationMemory", null);
			// Points the main window's memory setting at this memory so the window attaches it.
			Registry.Shared.Set("TranslationMemory", tm.ConnectionUrl.ToFileSystemPath());
			using (var lingo = new LingoWindow(mDir, "Open the file.")) {
				try {
					lingo.Select(0);
					// The caret goes into the target segment editor at its start, which the menu
					// command needs as its context.
					lingo.Focus(lingo.Pane.TargetSegmentEditor, 0, 0);
					var retrieve = new EditRetrieveSuggestionCommand();
					// Waits until the command reports itself enabled, since it can be invoked only
					// then.
					LingoWindow.WaitFor(() => CommandRouter.QueryState(lingo.Main, this, retrieve, null, false).Enabled);
					// A different translation is put in first so the check shows the suggestion
					// replaces it.
					lingo.Pane.NewTranslation = T("Datei");
					Assert.True(CommandRouter.TryInvoke(lingo.Main, this, retrieve));
					Assert.Equal("Öffnen Sie die Datei.", lingo.Pane.NewTranslation.DisplayString);
				} finally {
					((LingoTranslationMemoryController)lingo.Main.TranslationMemory).Close();
					Registry.Shared.Set("TranslationMemory", kept);
				}
			}
		}

		/// <summary>The Suggestions pane uploads only once it shows a segment, and its Copy tag N copies that tag alone.</summary>
		[Fact]
		public void SuggestionsPaneUploadsItsSegmentAndCopiesTheChosenTag() {
			var tm = Memory("pane");
			string kept = Registry.Shared.GetString("TranslationMemory", null);
			Registry.Shared.Set("TranslationMemory", tm.ConnectionUrl.ToFileSystemPath());
			using (var lingo = new LingoWindow(mDir, "Click <g id=\"1\">Save</g> now<x id=\"2\"/>")) {
				try {
					var pane = lingo.OpenPane<SuggestionsPaneView>(new ViewOpenSuggestionsPaneCommand(), "Suggestions");
					// With no segment shown yet, the pane's upload command is refused.
					Assert.False(CommandRouter.TryInvoke(pane, pane, new ToolsUploadStringsCommand()));
					lingo.Select(0);
					lingo.Focus(lingo.Pane.TargetSegmentEditor, 0, 0);
					pane.InitiateUpdate();
					// Reads the pane's non-public TranslatedXml property by reflection; renaming
					// it breaks this test.
					var box = ((XmlControlTextEditor)typeof(SuggestionsPaneView).GetProperty("TranslatedXml", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(pane)).TextControl;
					box.BoxView.SelectText(0, box.BoxView.DisplayText.Length);
					box.BoxView.InsertText("Jetzt speichern");
					// "Jetzt " is 6 characters and "speichern" 9, so this selects exactly
					// "speichern".
					box.BoxView.SelectText(6, 9);
					// Tag 1 alone wraps the selection; the source's x id 2 is not added.
					Assert.True(CommandRouter.TryInvoke(pane, pane, new EditRetrieveTagCommand(), 1));
					Assert.Equal("Jetzt <g id=\"1\">speichern</g>", box.GetSegment());
					Assert.True(CommandRouter.TryInvoke(pane, pane, new ToolsUploadStringsCommand()));
					// Once the pane shows a segment the upload runs and writes the translation
					// into row 0 of the target table, shown without tags.
					Assert.Equal("Jetzt speichern", Convert.ToString(lingo.Editor.TargetSegmentTable["Translation", 0].Value));
				} finally {
					((LingoTranslationMemoryController)lingo.Main.TranslationMemory).Close();
					Registry.Shared.Set("TranslationMemory", kept);
				}
			}
		}

		/// <summary>Upload Entire Project fills the memory from one project, Apply TM to Project leverages it in another (the Translate menu's dialogs).</summary>
		[Fact]
		public void ProjectUploadAndLeverageRunInTheirProgressDialogs() {
			var tm = Memory("menu");
			// "Done" has both units translated; "Fresh" has the same first source untranslated and
			// a second source close to but not the same as "Close it.".
			LingoProject done = Project("Done", new[] { "Open the file.", "Öffnen Sie die Datei.", "Close it.", "Schließen Sie es." });
			LingoProject fresh = Project("Fresh", new[] { "Open the file.", null, "Close it now.", null });
			var said = new List<string>();
			// Records every message the dialogs pass to the user and answers OK.
			UserAgent.Responder = (m, b) => { said.Add(m); return DialogResult.OK; };
			// A Windows Forms timer that closes any open Dialog after 60 seconds, so a dialog that
			// never ends fails the test instead of hanging it.
			var guard = new Timer { Interval = 60000 };
			guard.Tick += (s, e) => { foreach (Form f in System.Windows.Forms.Application.OpenForms.OfType<Dialog>().ToList()) f.Close(); };
			guard.Start();
			try {
				using (var upload = new MultipleFileUploadProgressDialog(done, tm)) {
					upload.ShowDialog();
					Assert.False(upload.Failed);
					// Both translated units of "Done" were uploaded.
					Assert.Equal("Uploaded 2 translations to the translation memory", upload.ResultSummary);
				}
				// The leverage threshold is taken from the project being filled.
				using (var leverage = new SuggestProjectProgressDialog(fresh) { TranslationMemory = tm, Threshold = fresh.AcceptFuzzyThreshold })
					leverage.ShowDialog();
				// Only the leverage dialog's summary went through Responder: one exact match,
				// "Open the file.", which is 3 words.
				Assert.Equal(new[] { "Applied 1 segments with 3 words from the translation memory" }, said);
				var xlf = new XmlDocument();
				xlf.Load(fresh.CollectFiles().Single().ToFileSystemPath());
				var ns = new XmlNamespaceManager(xlf.NameTable);
				ns.AddNamespace("x", "urn:oasis:names:tc:xliff:document:1.2");
				// The first unit received the stored translation; the unmatched unit's target ends
				// up holding its source text.
				Assert.Equal(new[] { "Öffnen Sie die Datei.", "Close it now." }, xlf.SelectNodes("//x:trans-unit/x:target", ns).Cast<XmlNode>().Select(n => n.InnerText));
			} finally {
				guard.Dispose();
				UserAgent.Responder = null;
			}
		}

		/// <summary>Edit Translation Memory opens the memory in the database editor (its file name holding an ampersand): page, filter by language pair, edit, add, delete, save.</summary>
		[Fact]
		public void TranslationMemoryIsEditedInTheDatabaseEditor() {
			var said = new List<string>();
			UserAgent.Responder = (m, b) => { said.Add(m); return DialogResult.Yes; };
			// The ampersand in the memory's file name checks that opening and saving in the editor
			// handle it.
			var check = InDatabaseEditor(tm => {
				Upload(tm, OverwriteMode.Default, Pair("One", "Eins", 0), Pair("Two <g id=\"1\">bold</g>", "Zwei <g id=\"1\">fett</g>", 1));
				new BatchUploadController("fr", "de", tm, OverwriteMode.Default) { TranslationsToUpload = new[] { Pair("Un", "Eins", 0) } }.Upload();
			}, editor => {
				// The editor lists entries of both language pairs, in upload order.
				Assert.Equal(3, editor.SourceSegmentTable.RowCount);
				Assert.Equal(new[] { "One", "Two bold", "Un" }, editor.SourceSegmentTable.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Source"].Value));

				// Changes the tagged translation of row 1; the check after saving expects "Zwo"
				// with its tag.
				editor.TargetSegmentTable.RunSetOperation(1, "Translation", T("Zwo <g id=\"1\">fett</g>"));
				Assert.True(CommandRouter.TryInvoke(editor, this, new EditNewCommand()));
				Assert.Equal(4, editor.TargetSegmentTable.RowCount);
				// The new row is index 3; it needs a source, target language and translation to be
				// saved as an entry.
				editor.SourceSegmentTable.RunSetOperation(3, "Source", T("Four"));
				editor.TargetSegmentTable.RunSetOperation(3, "TargetLanguage", "de");
				editor.TargetSegmentTable.RunSetOperation(3, "Translation", T("Vier"));
				editor.SourceSegmentTable.ClearSelection();
				editor.SourceSegmentTable.Rows[0].Selected = true;
				// Deleting row 0 removes "One", which leaves 3 rows.
				Assert.True(CommandRouter.TryInvoke(editor.SourceSegmentTable, this, new EditDeleteCommand()));
				Assert.Equal(3, editor.SourceSegmentTable.RowCount);
				// The older editor of a memory opens the same file.
				using (var twin = new LingoTranslationMemoryDatabaseEditor { OwnerEditor = editor.RootEditor }) {
					twin.Open(editor.CurrentUrl);
					Assert.Equal(editor.CurrentUrl.ToString(), twin.Document.DocumentElement.GetAttribute("href"));
				}

				// Visiting rows keeps one content handler on the source box; a language picked with no row selected changes nothing.
				var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
				var pane = (TELTATRO.LingoEditorKit.BaseLingoEditorPaneView)typeof(TELTATRO.LingoEditorKit.LingoEditor).GetProperty("PaneView", flags).GetValue(editor);
				// Counts the handlers on the source box's ContentChanged field, read by
				// reflection.
				Func<int> handlers = () => ((Delegate)typeof(TELTATRO.XmlTextKit.BoxView).GetField("ContentChanged", flags).GetValue(pane.SourceSegmentEditor.TextControl.BoxView)).GetInvocationList().Length;
				int before = handlers(), modified = editor.Modified;
				// Selects rows 0, 1, 0 in turn; the count must not grow with each visit.
				for (int i = 0; i < 3; i++) {
					editor.SourceSegmentTable.ClearSelection();
					editor.SourceSegmentTable.Rows[i % 2].Selected = true;
				}
				Assert.Equal(before, handlers());
				editor.SourceSegmentTable.ClearSelection();
				editor.TargetSegmentTable.ClearSelection();
				foreach (string picker in new[] { "mSourceLanguagePicker", "mTargetLanguagePicker" })
					((ComboBox)pane.GetType().GetField(picker, flags).GetValue(pane)).SelectedIndex = 5;
				// With no row selected the pickers must leave the modified count unchanged.
				Assert.Equal(modified, editor.Modified);

				// Changing the language filter asks to save first (Yes saves), then shows that pair's entries.
				Assert.True(CommandRouter.TryInvoke(editor, this, new TELTATRO.LingoEditorKit.ToolsChooseLanguagePairCommand(), new LanguagePair("fr", "de")));
				// Exactly one prompt, the save question, and the Yes answer saved the changes, so
				// Modified is back to 0.
				Assert.Single(said);
				Assert.Equal(0, editor.Modified);
				Assert.Equal(new[] { "Un" }, editor.SourceSegmentTable.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Source"].Value));
			}, "Memory & more");
			// The memory reopened after saving holds the edit and the new entry and has lost the
			// deleted one.
			Assert.Equal("Zwo <g id=\"1\">fett</g>", check.Suggest("en", T("Two <g id=\"1\">bold</g>"), "de")[0].TargetSegment.XliffString);
			Assert.Equal("Vier", check.Suggest("en", T("Four"), "de")[0].TargetSegment.DisplayString);
			Assert.Empty(check.Suggest("en", T("One"), "de"));
		}

		/// <summary>Undo after a Delete brings the entry back and leaves the other entries as they were, also after an edit of the last row, and an edit after a Delete goes to its own entry (issue 33).</summary>
		[Fact]
		public void UndoAfterADeleteLeavesTheOtherEntriesAsTheyWere() {
			// Nine entries "Sentence number i" to "Satz i", shown as rows 0 to 8.
			var check = InDatabaseEditor(tm => Upload(tm, OverwriteMode.Default, Enumerable.Range(1, 9).Select(i => Pair("Sentence number " + i, "Satz " + i, i)).ToArray()), editor => {
				// Edits a row, deletes row 1, then undoes the given number of times, so undos
				// decides whether the edit itself survives.
				Action<int, string, int> editDeleteUndo = (row, text, undos) => {
					editor.TargetSegmentTable.RunSetOperation(row, "Translation", T(text));
					editor.SourceSegmentTable.ClearSelection();
					editor.SourceSegmentTable.Rows[1].Selected = true;
					Assert.True(CommandRouter.TryInvoke(editor.SourceSegmentTable, this, new EditDeleteCommand()));
					for (int i = 0; i < undos; i++)
						Assert.True(CommandRouter.TryInvoke(editor, this, new EditUndoCommand()));
				};
				// Two undos bring back the deleted row and then the edit of the last row, so row 8
				// reads "Satz 9" again.
				editDeleteUndo(8, "Satz 9Y", 2);
				// One undo brings back only the deleted row; the edit to "Satz 5X" stays.
				editDeleteUndo(4, "Satz 5X", 1);
				Assert.Equal(Enumerable.Range(1, 9).Select(i => i == 5 ? "Satz 5X" : "Satz " + i), editor.TargetSegmentTable.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Translation"].Value));
				// An edit after a Delete goes to its own entry.
				editDeleteUndo(0, "Satz 1", 0);
				// After that delete, row 4 holds "Sentence number 6", so this edit must reach that
				// entry.
				editor.TargetSegmentTable.RunSetOperation(4, "Translation", T("Satz 6Z"));
			});
			// What was saved: entry 2 gone, 5 and 6 carrying their edits, the rest unchanged.
			Assert.Equal(new[] { 1, 3, 4, 5, 6, 7, 8, 9 }.Select(i => i == 5 ? "Satz 5X" : i == 6 ? "Satz 6Z" : "Satz " + i), new[] { 1, 3, 4, 5, 6, 7, 8, 9 }.Select(i => check.Suggest("en", T("Sentence number " + i), "de")[0].TargetSegment.DisplayString));
		}

		/// <summary>In a sorted grid, a typed edit, Delete and an edit's Undo after another sort reach the unit of the row chosen, in the grid and in what Save writes (issue 50).</summary>
		[Fact]
		public void InASortedGridEditsDeleteAndUndoReachTheChosenUnit() {
			// Descending sort puts them as Rake, Mow, Fill, Bulbs, unlike their upload order.
			string[] sources = { "Mow the lawn", "Bulbs", "Fill the can", "Rake the leaves" };
			var check = InDatabaseEditor(tm => Upload(tm, OverwriteMode.Default, sources.Select((s, i) => Pair(s, "Satz " + i, i)).ToArray()), editor => {
				var grid = editor.SourceSegmentTable;
				// Looks up a row's current index by its source, since each sort moves the rows.
				Func<string, int> row = s => grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["Source"].Value == s).Index;
				grid.Sort(grid.Columns["Source"], System.ComponentModel.ListSortDirection.Descending);
				editor.TargetSegmentTable.RunSetOperation(row("Bulbs"), "Translation", T("Zwiebeln"));
				grid.ClearSelection();
				grid.Rows[row("Fill the can")].Selected = true;
				// Deletes "Fill the can", chosen by its sorted position.
				Assert.True(CommandRouter.TryInvoke(grid, this, new EditDeleteCommand()));
				grid.Sort(grid.Columns["Source"], System.ComponentModel.ListSortDirection.Descending);
				editor.TargetSegmentTable.RunSetOperation(row("Mow the lawn"), "Translation", T("Mähen"));
				// The sort changes before the undo, so the undo must still find the "Mähen" edit's
				// unit.
				grid.Sort(grid.Columns["Source"], System.ComponentModel.ListSortDirection.Ascending);
				Assert.True(CommandRouter.TryInvoke(editor, this, new EditUndoCommand()));
				// The undo reverted only "Mow the lawn"; "Rake the leaves" was never touched.
				Assert.Equal(new[] { "Satz 0", "Satz 3" }, new[] { row("Mow the lawn"), row("Rake the leaves") }.Select(i => editor.TargetSegmentTable["Translation", i].Value));
			});
			Assert.Empty(check.Suggest("en", T("Fill the can"), "de"));
			// Saved: "Bulbs" keeps its edit, and the other two keep their original targets.
			Assert.Equal(new[] { "Satz 0", "Zwiebeln", "Satz 3" }, new[] { 0, 1, 3 }.Select(i => check.Suggest("en", T(sources[i]), "de")[0].TargetSegment.DisplayString));
		}

		/// <summary>Runs steps in the database editor of a memory filled first, opened from the main window, saves, and gives the memory as saved.</summary>
		LingoTranslationMemoryController InDatabaseEditor(Action<LingoTranslationMemoryController> fill, Action<TELTATRO.LingoEditorKit.LingoTranslationMemoryDatabaseEditor> steps, string name = "db") {
			// Saved here and restored in finally, since attaching a memory can change the shared
			// setting.
			string kept = Registry.Shared.GetString("TranslationMemory", null);
			var tm = Memory(name);
			fill(tm);
			// Closed before the main window opens the same file in its editor.
			tm.Close();
			var main = new LingoMdiEditor();
			var form = new Form { Size = new System.Drawing.Size(900, 600) };
			try {
				main.Dock = DockStyle.Fill;
				form.Controls.Add(main);
				form.Show();
				Assert.True(main.AttachTranslationMemory(tm.ConnectionUrl));
				// Opens the attached memory in the database editor, found next by its URL.
				Assert.True(CommandRouter.TryInvoke(main, this, new EditDatabaseCommand()));
				steps((TELTATRO.LingoEditorKit.LingoTranslationMemoryDatabaseEditor)main.FindContainedEditor(tm.ConnectionUrl));
				// Saves whatever the steps changed before the window is torn down.
				CommandRouter.TryInvoke(main, this, new FileSaveCommand());
			} finally {
				UserAgent.Responder = null;
				((LingoTranslationMemoryController)main.TranslationMemory)?.Close();
				form.Dispose();
				Registry.Shared.Set("TranslationMemory", kept);
			}
			// Reopens the saved file with a new controller, so callers check what Save wrote.
			return Memory(name);
		}

		[Fact]
		public void MainWindowAttachesTheChosenMemoryOrAsksOnce() {
			string kept = Registry.Shared.GetString("TranslationMemory", null);
			var asked = new List<string>();
			// Cancel to every question, recording each question asked.
			UserAgent.Responder = (m, b) => { asked.Add(m); return DialogResult.Cancel; };
			try {
				Registry.Shared.Set("TranslationMemory", null);
				var mdi = new LingoMdiEditor();
				// With no memory set, the database command is disabled.
				Assert.False(CommandRouter.QueryState(mdi, this, new EditDatabaseCommand(), null, false).Enabled);
				Assert.Null(mdi.AssureTranslationMemoryProvider());
				Assert.Null(mdi.AssureTranslationMemoryProvider());
				// Both calls return null after a cancel, but only the first one asks.
				Assert.Single(asked);

				var tm = Memory("chosen");
				tm.Close();
				// The setting now names an existing memory file, which a new main window should
				// attach.
				Registry.Shared.Set("TranslationMemory", tm.ConnectionUrl.ToFileSystemPath());
				var next = new LingoMdiEditor();
				var attached = next.AssureTranslationMemoryProvider();
				// The attached memory is the one the setting names, compared as file system paths.
				Assert.Equal(tm.ConnectionUrl.ToFileSystemPath(), attached.ConnectionUrl.ToFileSystemPath());
				// Once a memory is attached, TMX export is enabled.
				Assert.True(CommandRouter.QueryState(next, this, new ToolsExportTMXCommand(), null, false).Enabled);
				((LingoTranslationMemoryController)attached).Close();
			} finally {
				UserAgent.Responder = null;
				Registry.Shared.Set("TranslationMemory", kept);
			}
		}
	}
}
