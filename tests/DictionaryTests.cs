/*
 * Covers the dictionary features from the wrapper calls up to the editor windows. Each test builds
 * dictionaries in its own temporary folder and points XDG_CONFIG_HOME below it, so the user
 * database folder that DictionaryManager searches is fresh for every test and is deleted by
 * Dispose. NewDictionary creates and opens a dictionary, Pairs builds Word/Left/Right upload
 * documents, and Rights reads back the sorted Right texts. Some tests call Upload, Lookup, Search
 * and Synchronize directly. Others route commands to the window and editors through CommandRouter
 * and then reopen the file to check what was stored. The "UI" collection keeps these tests from
 * running in parallel with other UI tests, which share UserAgent.Responder, the registry and the
 * environment variable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using Mono.Data.Sqlite;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.GridViewEditorKit;
using TELTATRO.LingoDatabaseEditorKit;
using TELTATRO.LingoEditorKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoMdiEditorKit;
using TELTATRO.LingoTranslationDictionaryKit;
using Xunit;

namespace Tests {
	/// <summary>Dictionaries: create, import, look up as the Dictionary pane does, search, upload, sync.</summary>
	[Collection("UI")]
	public class DictionaryTests : IDisposable {
		/// <summary>
		/// xUnit makes a new instance for each test, so the GUID in "N" format (32 hex digits, no
		/// hyphens) gives every test its own folder.
		/// </summary>
		readonly string mFolder = Path.Combine(Path.GetTempPath(), "dicttests-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// The earlier value is kept so Dispose can restore it; if it was unset this is null, and
		/// setting null later removes the variable again.
		/// </summary>
		readonly string mOldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

		/// <summary>
		/// The folder is created first because the config folder below it, and so the user's
		/// database folder, are derived from it.
		/// </summary>
		public DictionaryTests() {
			Directory.CreateDirectory(mFolder);
			// the user's database folder (Url.CompanyUserApplicationDataPath) lies below it
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(mFolder, "config"));
		}

		/// <summary>
		/// The variable is restored before the folder is removed; the recursive delete also takes
		/// every dictionary folder a test created.
		/// </summary>
		public void Dispose() {
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", mOldConfig);
			Directory.Delete(mFolder, true);
		}

		/// <summary>
		/// CreateDatabase names the folder "[category.]en_de.mcddbf", and the same name is rebuilt
		/// here to open it: category "Med" gives "Med.en_de.mcddbf", null gives "en_de.mcddbf". The
		/// caller owns the returned wrapper and must dispose it.
		/// </summary>
		LingoDictionaryDatabaseWrapper NewDictionary(string category) {
			LingoDictionaryDatabaseWrapper.CreateDatabase(new Url(mFolder), "en", "de", category);
			string name = (category == null ? "" : category + ".") + "en_de";
			// The cast throws InvalidCastException if Create returns another wrapper type for this
			// folder.
			return (LingoDictionaryDatabaseWrapper)DictionaryDatabaseWrapper.Create(new Url(Path.Combine(mFolder, name + ".mcddbf")));
		}

		/// <summary>
		/// Reads the arguments as flat triples (left, right, category): Pairs("heart", "Herz",
		/// "Anatomy") gives &lt;Dictionary&gt;&lt;Word
		/// Category="Anatomy"&gt;&lt;Left&gt;heart&lt;/Left&gt;&lt;Right&gt;Herz&lt;/Right&gt;&lt;/Word&gt;&lt;/Dictionary&gt;.
		/// A null category leaves out the attribute, and a length that is not a multiple of three
		/// throws IndexOutOfRangeException on the last triple.
		/// </summary>
		static XmlDocument Pairs(params string[] leftRightCategory) {
			var doc = new XmlDocument();
			doc.LoadXml("<Dictionary/>");
			for (int i = 0; i < leftRightCategory.Length; i += 3) {
				XmlElement word = doc.CreateElement("Word");
				if (leftRightCategory[i + 2] != null)
					word.SetAttribute("Category", leftRightCategory[i + 2]);
				// AppendChild returns the node it appended, so InnerText sets the new element's
				// text.
				word.AppendChild(doc.CreateElement("Left")).InnerText = leftRightCategory[i];
				word.AppendChild(doc.CreateElement("Right")).InnerText = leftRightCategory[i + 1];
				doc.DocumentElement.AppendChild(word);
			}
			return doc;
		}

		/// <summary>
		/// The texts are sorted so that assertions do not depend on the order of the search
		/// results; a Word without a Right child throws NullReferenceException here.
		/// </summary>
		static string[] Rights(XmlDocument found) {
			return found.DocumentElement.ChildNodes.Cast<XmlNode>().Select(w => w["Right"].InnerText).OrderBy(s => s).ToArray();
		}

		/// <summary>
		/// A dictionary made where the program looks, three pairs imported into it; in the Lingo editor
		/// Ctrl+D opens the Dictionary pane, which looks up the word at the caret, and Retrieve Term puts
		/// the term in its place.
		/// </summary>
		[Fact]
		public void ImportedTermsAreFoundInANewDictionaryByTheDictionaryPaneAndOneIsInserted() {
			string file = Path.Combine(mFolder, "terms.txt");
			// The file is tab-separated: a header row, a row of language codes and a row of
			// dashes, then three terms. The French cell of "tree" is empty.
			File.WriteAllText(file, "Term\tGerman\tFrench\r\nCode\tde\tfr\r\n-\t-\t-\r\nhouse\tHaus\tmaison\r\ntree\tBaum\t\r\ncar\tAuto\tvoiture\r\n");
			IDictionary<string, IList<ITranslationSuggestion>> imported = TerminologyImporter.Import(new Url(file));
			// Results are keyed by language code; "fr" gets only two entries because the empty
			// French cell of "tree" adds none.
			Assert.Equal(3, imported["de"].Count);
			Assert.Equal(2, imported["fr"].Count);

			// This folder lies below the XDG_CONFIG_HOME the constructor set, so the manager finds
			// only databases made in this test.
			IUrl userFolder = DictionaryManager.UserDatabaseFolder;
			LingoDictionaryDatabaseWrapper.CreateDatabase(userFolder, "en", "de", null);
			var manager = new DictionaryManager("en", "de");
			Assert.Single(manager.Databases);
			// Each imported suggestion becomes a triple of its source and target display strings
			// with no category.
			var upload = Pairs(imported["de"].SelectMany(p => new[] { p.SourceSegment.DisplayString, p.TargetSegment.DisplayString, null }).ToArray());
			// Upload returns the number of pairs it added, here all three.
			Assert.Equal(3, manager.Upload(upload));
			// Every database the manager opened is disposed before the window below is built; the
			// manager is not used again.
			foreach (var db in manager.Databases)
				db.Dispose();

			using (var lingo = new LingoWindow(mFolder, "The House is old.")) {
				Assert.True(lingo.Main.LookupAccelerator(Keys.Control | Keys.D));
				var dictionaryPane = (DictionaryPaneView)lingo.Main.FindPaneView("Dictionary");
				lingo.Select(0);
				// The caret is put at offset 6 of the target box, which is inside "House" ("The "
				// takes offsets 0 to 3). The pane then looks up that word although it is
				// capitalised and the stored term is "house".
				lingo.Focus(lingo.Pane.TargetSegmentEditor, 6, 0);
				dictionaryPane.InitiateUpdate();
				Assert.Equal(1, dictionaryPane.Table.RowCount);
				Assert.Equal("Haus", dictionaryPane[0]);
				Assert.Equal("en_de", dictionaryPane.Table["Dictionary", 0].Value);
				// The Path column holds the file-system path of the dictionary's .mcddbf folder in
				// the user folder.
				Assert.Equal(userFolder.AddFolder("en_de.mcddbf").ToFileSystemPath(), dictionaryPane.Table["Path", 0].Value);

				// Edit > Retrieve Term while the target box has the focus
				dictionaryPane.Table.CurrentCell = dictionaryPane.Table["Term", 0];
				// TryInvoke returns true only when some command target handled Retrieve Term.
				Assert.True(CommandRouter.TryInvoke(lingo.Main, this, new EditRetrieveDictionaryTermCommand()));
				// Only the word at the caret is replaced; the rest of the segment stays as it was.
				Assert.Equal("The Haus is old.", lingo.Pane.NewTranslation.DisplayString);
			}
		}

		[Fact]
		public void LookupFindsPairsWithAndWithoutCategoryAndAddsNoneTwice() {
			using (var dictionary = NewDictionary("Med")) {
				// "heart" appears twice, once with the category Anatomy and once without, so one
				// lookup must return two terms.
				var pairs = Pairs("heart", "Herz", "Anatomy", "heart", "Mut", null, "blood", "Blut", null);
				Assert.Equal(3, dictionary.Upload(pairs));
				// Uploading the same document again adds nothing, so a pair that is already
				// stored, with or without a category, is never duplicated.
				Assert.Equal(0, dictionary.Upload(pairs));

				var found = new List<IDictionaryTerm>();
				dictionary.Lookup("heart", found);
				// TermClass carries the category name and is empty for the pair without one.
				Assert.Equal(new[] { "Herz/Anatomy", "Mut/" }, found.Select(t => t.ResultTerm + "/" + t.TermClass).OrderBy(s => s).ToArray());
				// The category list also holds an entry whose Id is Guid.Empty; apart from it,
				// only the uploaded category Anatomy exists, not the "Med" from the file name.
				Assert.Equal("Anatomy", dictionary.CategoryDataSource.Single(c => c.Id != Guid.Empty).Name);

				// two terms whose stored hashes are the same
				Assert.Equal(2, dictionary.Upload(Pairs("glbvs", "eins", null, "yacxa", "zwei", null)));
				found.Clear();
				dictionary.Lookup("yacxa", found);
				// After the list is cleared, the second of the two terms is found alone and with
				// its own translation.
				Assert.Equal("zwei", Assert.Single(found).ResultTerm);
			}
			// After the wrapper is disposed, the data file exists inside the dictionary folder and
			// is named after the folder.
			Assert.True(File.Exists(Path.Combine(mFolder, "Med.en_de.mcddbf", "Med.en_de.mcddb")));
		}

		/// <summary>A pair added to a second, new category, then deleted as the search lists it in the first: it stays in the second.</summary>
		[Fact]
		public void APairAddedToASecondCategoryAndDeletedInTheFirstStaysInTheSecond() {
			using (var dictionary = NewDictionary(null)) {
				// The same pair is stored twice, once under Anatomy and once under Med.
				dictionary.Upload(Pairs("heart", "Herz", "Anatomy", "heart", "Herz", "Med"));
				var doc = dictionary.Search("heart");
				// ToList takes a snapshot because removing children while enumerating the live
				// ChildNodes list would skip nodes. Only the Anatomy entry stays, marked Deleted,
				// so the upload touches nothing else.
				foreach (XmlElement word in doc.DocumentElement.ChildNodes.Cast<XmlElement>().ToList())
					if (word.GetAttribute("Category") == "Anatomy")
						word.SetAttribute("Deleted", "true");
					else
						doc.DocumentElement.RemoveChild(word);
				dictionary.Upload(doc);
				var found = new List<IDictionaryTerm>();
				dictionary.Lookup("heart", found);
				Assert.Equal("Herz/Med", found.Select(t => t.ResultTerm + "/" + t.TermClass).Single());
			}
		}

		/// <summary>Setting the languages one by one loads that pair's dictionaries in place of the old ones; null unloads them until a language is set again.</summary>
		[Fact]
		public void ChangingALanguageLoadsThatPairsDictionariesInPlaceOfTheOld() {
			// Two dictionaries, en_de and en_fr, are created in the user folder; each change of
			// language below must load just one of them.
			foreach (string right in new[] { "de", "fr" })
				LingoDictionaryDatabaseWrapper.CreateDatabase(DictionaryManager.UserDatabaseFolder, "en", right, null);
			// The parameterless manager starts with no languages, so nothing loads until both are
			// set.
			var manager = new DictionaryManager();
			manager.LeftLanguage = "en";
			manager.RightLanguage = "de";
			Assert.Equal("de", Assert.Single(manager.Databases).RightLanguage);
			manager.RightLanguage = "fr";
			Assert.Equal("fr", Assert.Single(manager.Databases).RightLanguage);
			// Clearing the left language unloads everything; the right language stays "fr", so
			// setting the left again loads en_fr and not en_de.
			manager.LeftLanguage = null;
			Assert.Null(manager.LeftLanguage);
			Assert.Empty(manager.Databases);
			manager.LeftLanguage = "en";
			Assert.Equal("fr", Assert.Single(manager.Databases).RightLanguage);
			// The test ends with no databases loaded, as the null language above showed.
			manager.LeftLanguage = null;
		}

		[Fact]
		public void SearchListsAndCountsMatches() {
			using (var dictionary = NewDictionary(null)) {
				dictionary.Upload(Pairs("house", "Haus", null, "horse", "Pferd", null, "tree", "Baum", "Nature"));

				// "*" matches every pair, and LastFullCount reports the number of matches of the
				// last search.
				XmlDocument all = dictionary.Search("*");
				Assert.Equal(new[] { "Baum", "Haus", "Pferd" }, Rights(all));
				Assert.Equal(3, dictionary.LastFullCount);
				// A trailing "*" matches by prefix: "ho*" finds "house" and "horse" but not
				// "tree".
				Assert.Equal(new[] { "Haus", "Pferd" }, Rights(dictionary.Search("ho*")));
				Assert.Equal(2, dictionary.LastFullCount);
				// Without a wildcard the left term must match as a whole, so "hou" finds nothing.
				Assert.Empty(Rights(dictionary.Search("hou")));
			}
		}

		[Fact]
		public void SetupDictionariesMakesADictionaryWhereThePaneLooksAndThenNamesIt() {
			var messages = new List<string>();
			// Every prompt is recorded and answered Yes, which lets the first run create a
			// dictionary.
			UserAgent.Responder = (message, buttons) => { messages.Add(message); return DialogResult.Yes; };
			var mdi = new LingoMdiEditor();
			try {
				// The default languages come from the shared registry, with "en" and "ja" when
				// nothing is stored; the dictionary made is expected under exactly this pair.
				string left = TELTATRO.CoreKit.Registry.Shared.GetString("DefaultLanguages/SourceLanguage", "en");
				string right = TELTATRO.CoreKit.Registry.Shared.GetString("DefaultLanguages/TargetLanguage", "ja");
				Assert.True(CommandRouter.TryInvoke(mdi, null, new ToolsSetupDictionariesCommand()));
				// With no dictionary for the pair, the command first asks, and the Yes answer
				// makes one in the folder the manager and pane search.
				Assert.StartsWith("There is no dictionary", messages[0]);
				var manager = new DictionaryManager(left, right);
				DictionaryDatabaseWrapper made = Assert.Single(manager.Databases);
				made.Dispose();

				messages.Clear();
				// A second run finds the dictionary it made and reports its file name in a single
				// message instead of asking again.
				Assert.True(CommandRouter.TryInvoke(mdi, null, new ToolsSetupDictionariesCommand()));
				Assert.Contains(left + "_" + right + ".mcddbf", Assert.Single(messages));
			} finally {
				// The responder is cleared and the editor disposed even when an assertion fails,
				// so other UI tests see no leftover answers.
				UserAgent.Responder = null;
				mdi.Dispose();
			}
		}

		/// <summary>In the Lingo window's dictionary editor: Assign Sync IDs numbers a dictionary's words, Properties shows the page whose Synchronize Now... brings them into another.</summary>
		[Fact]
		public void TheLingoWindowsDictionaryEditorAssignsSyncIdsAndSynchronizesFromItsProperties() {
			using (var remote = NewDictionary("Remote")) {
				var words = new XmlDocument();
				// Two hyphenation entries are stored, and only the first carries a ChangeDate,
				// which must survive the sync unchanged.
				words.LoadXml("<Dictionary><Hyphenation ChangeDate='2024-02-03T04:05:06'><Word>Haus</Word><Rule>Haus</Rule></Hyphenation><Hyphenation><Word>Fenster</Word><Rule>Fens-ter</Rule></Hyphenation></Dictionary>");
				remote.UploadNew(words);
			}
			// The local dictionary starts empty; it is created and closed here so the window can
			// open it below.
			NewDictionary(null).Dispose();
			string remoteUrl = Path.Combine(mFolder, "Remote.en_de.mcddbf", "Remote.en_de.mcddb");
			using (var lingo = new LingoWindow(mFolder, "The house.")) {
				lingo.Main.OpenEditorForUrl(new Url(remoteUrl));
				// The remote dictionary is opened first and the command is routed to it as the
				// active editor.
				Assert.True(CommandRouter.TryInvoke(lingo.Main.FindActiveContainedEditor(), this, new PatchDatabaseCommand()));
				lingo.Main.OpenEditorForUrl(new Url(Path.Combine(mFolder, "en_de.mcddbf", "en_de.mcddb")));
				// The local dictionary's editor is kept because the Properties command below makes
				// a different editor type active.
				var editor = (TELTATRO.LingoEditorKit.LingoDictionaryDatabaseEditor)lingo.Main.FindActiveContainedEditor();
				Assert.True(CommandRouter.TryInvoke(editor, this, new FilePropertiesCommand()));
				var properties = (TELTATRO.LingoDatabaseEditorKit.LingoDictionaryDatabaseEditor)lingo.Main.FindActiveContainedEditor();
				var page = (LocalDictionaryDialogPage)properties.PropertiesDialog.CurrentPage;
				// The remote path given to the page is the data file inside the remote dictionary
				// folder.
				Assert.Equal(DialogResult.OK, page.Synchronize(remoteUrl));
				var local = (LingoDictionaryDatabaseWrapper)editor.DatabaseWrapper;
				// Both remote words are now numbered, so the last sync id is 2.
				Assert.Equal(2, local.GetLastSyncID());
				XmlDocument copied = local.Download(1, 2);
				// Both rules arrived; they are sorted so that the download order does not matter.
				Assert.Equal(new[] { "Fens-ter", "Haus" }, copied.DocumentElement.ChildNodes.Cast<XmlNode>().Select(n => n["Rule"].InnerText).OrderBy(r => r));
				XmlNode haus = copied.DocumentElement.ChildNodes.Cast<XmlNode>().Single(n => n["Word"].InnerText == "Haus");
				Assert.Equal(new DateTime(2024, 2, 3, 4, 5, 6), DateTime.Parse(haus.Attributes["ChangeDate"].Value));
				// a second run copies nothing again
				Assert.Equal(DialogResult.OK, page.Synchronize(remoteUrl));
				// After the second run the local dictionary still holds exactly the two words.
				Assert.Equal(2, local.Download(0, 100).DocumentElement.ChildNodes.Count);
			}
		}

		/// <summary>
		/// A sync from a dictionary of 205 words, then of its 202 change records after a first batch of
		/// 200 came in alone (a sync stopped there): each word arrives once, the later changes still come,
		/// and a deleted word is deleted, not the term pair of the same id.
		/// </summary>
		[Fact]
		public void ASyncBringsEachWordOnceAndTheChangesAfterAStoppedBatchAndDeletesTheDeletedWords() {
			using (var remote = NewDictionary("Remote"))
			using (var local = NewDictionary(null))
			using (var sql = new SqliteConnection("Data Source=" + Path.Combine(mFolder, "Remote.en_de.mcddbf", "Remote.en_de.mdf"))) {
				// These three term pairs must outlive every word deletion that follows.
				local.Upload(Pairs("a", "A", null, "b", "B", null, "c", "C", null));
				sql.Open();
				// Each statement is prefixed with a recursive CTE that yields i = 1 to 205, so the
				// inserts can select their rows from n.
				Action<string> run = text => new SqliteCommand("WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 205) " + text, sql).ExecuteNonQuery();
				// Word i gets SyncID i, the text "w" followed by i and the rule "w-" followed by
				// i: 205 words in all.
				run("INSERT INTO Word (SyncID, Word, HyphenationRule) SELECT i, 'w' || i, 'w-' || i FROM n");
				// Synchronize needs an ExecContext on the local wrapper, so one is set before the
				// first sync.
				local.ExecContext = new ExecContext();
				local.Synchronize(remote);
				Assert.Equal(205, local.Download(0, 1000).DocumentElement.ChildNodes.Count);

				// words 3 and 4 deleted, the first and the last of the changes, 200 edits between them
				run("INSERT INTO Change (SyncID, Change) SELECT CASE i WHEN 1 THEN 3 WHEN 202 THEN 4 ELSE i + 3 END, CASE WHEN i IN (1, 202) THEN 1 ELSE 2 END FROM n WHERE i <= 202");
				// The remote's own word table drops the two words as well, so they cannot come
				// back with a full copy.
				run("DELETE FROM Word WHERE SyncID IN (3, 4)");
				// Only the first batch of changes is copied here; the full sync that follows must
				// still bring the record for SyncID 4, which lies after that batch.
				local.UploadChanges(remote.DownloadChanges(1, 200));
				local.Synchronize(remote);
				// LookupSyncID returns -1 for a word that is no longer stored.
				Assert.Equal(-1, local.LookupSyncID("w3"));
				Assert.Equal(-1, local.LookupSyncID("w4"));
				// An edited word keeps its sync id.
				Assert.Equal(5, local.LookupSyncID("w5"));
				// 205 words less the two deleted ones leave 203.
				Assert.Equal(203, local.Download(0, 1000).DocumentElement.ChildNodes.Count);
				// The three term pairs were uploaded before any word, yet removing the words with
				// SyncIDs 3 and 4 leaves them all.
				Assert.Equal(new[] { "A", "B", "C" }, Rights(local.Search("*")));
			}
		}

		/// <summary>The dictionary as the Lingo window opens it: its pairs in rows, a term typed in the target box, a pair added and one deleted, saved.</summary>
		[Fact]
		public void TheLingoWindowsDictionaryEditorEditsAddsDeletesAndSaves() {
			using (var dictionary = NewDictionary(null))
				dictionary.Upload(Pairs("house", "Haus", null, "tree", "Baum", null));
			// The editor keeps a Filter value in its registry section; it is cleared so the editor
			// lists every pair. It is cleared again after the window closes so later tests start
			// unfiltered.
			var filter = new TELTATRO.CoreKit.Registry(TELTATRO.CoreKit.Registry.Shared, "LingoDictionaryDatabaseEditor");
			filter.Set("Filter", null);
			using (var lingo = new LingoWindow(mFolder, "The house.")) {
				var url = new Url(Path.Combine(mFolder, "en_de.mcddbf", "en_de.mcddb"));
				lingo.Main.OpenEditorForUrl(url);
				var editor = lingo.Main.ContainedEditors.OfType<TELTATRO.LingoEditorKit.LingoDictionaryDatabaseEditor>().Single();
				// Rows are found by their Source text, so the test does not depend on the order in
				// which the editor lists pairs.
				Func<string, int> row = left => editor.SourceSegmentTable.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["Source"].Value == left).Index;
				Assert.Equal(2, editor.TargetSegmentTable.RowCount);
				Assert.Equal("Baum", editor.TargetSegmentTable["Translation", row("tree")].Value);
				// The TargetLanguage column shows the language name and not the code "de".
				Assert.Equal("German", editor.TargetSegmentTable["TargetLanguage", row("tree")].Value);

				editor.SourceSegmentTable.ClearSelection();
				editor.SourceSegmentTable.Rows[row("tree")].Selected = true;
				BaseLingoEditorPaneView pane = FindPane(editor);
				TELTATRO.XmlTextKit.BoxView box = pane.TargetSegmentEditor.TextControl.BoxView;
				// The four characters of "Baum" are selected and replaced, and the grid row
				// updates at once, before any save.
				box.SelectText(0, 4);
				box.InsertText("Strauch");
				Assert.Equal("Strauch", editor.TargetSegmentTable["Translation", row("tree")].Value);

				editor.SourceSegmentTable.ClearSelection();
				editor.SourceSegmentTable.Rows[row("house")].Selected = true;
				// The delete goes to the source grid with only the "house" row selected.
				Assert.True(CommandRouter.TryInvoke(editor.SourceSegmentTable, this, new EditDeleteCommand()));
				Assert.True(CommandRouter.TryInvoke(editor, this, new EditNewCommand()));
				// The new pair typed into its empty boxes, which show a placeholder.
				pane.SourceSegmentEditor.TextControl.BoxView.InsertText("car");
				// The target box fetched before still belongs to the pane, so the new row's
				// translation is typed into it.
				box.InsertText("Auto");
				Assert.True(CommandRouter.TryInvoke(editor, this, new FileSaveCommand()));
			}
			filter.Set("Filter", null);
			using (var dictionary = (LingoDictionaryDatabaseWrapper)DictionaryDatabaseWrapper.Create(new Url(Path.Combine(mFolder, "en_de.mcddbf")))) {
				// After the save, "Haus" is gone, "Baum" has become "Strauch" and "car" was added.
				Assert.Equal(new[] { "Auto", "Strauch" }, Rights(dictionary.Search("*")));
				Assert.Equal(new[] { "Auto" }, Rights(dictionary.Search("car")));
			}
		}

		/// <summary>Setup Dictionaries makes a dictionary and opens it in the Lingo window; New there adds the first pair's row.</summary>
		[Fact]
		public void NewInANewEmptyDictionaryAddsARow() {
			using (var lingo = new LingoWindow(mFolder, "The house.")) {
				// The setup prompt is answered Yes so the command creates the dictionary and opens
				// it without a dialog.
				UserAgent.Responder = (message, buttons) => DialogResult.Yes;
				Assert.True(CommandRouter.TryInvoke(lingo.Main, this, new ToolsSetupDictionariesCommand()));
				var editor = lingo.Main.ContainedEditors.OfType<TELTATRO.LingoEditorKit.LingoDictionaryDatabaseEditor>().Single();
				Assert.True(CommandRouter.TryInvoke(editor, this, new EditNewCommand()));
				// In an empty dictionary New adds the first row and selects it.
				Assert.Equal(1, editor.TargetSegmentTable.RowCount);
				Assert.True(editor.SourceSegmentTable.Rows[0].Selected);
			}
		}

		/// <summary>A pair added and saved, then its translation changed and saved again: the dictionary holds the pair once, with the new translation.</summary>
		[Fact]
		public void ASavedPairChangedAndSavedAgainIsStoredOnce() {
			using (var dictionary = NewDictionary(null))
				dictionary.Upload(Pairs("house", "Haus", null));
			var filter = new TELTATRO.CoreKit.Registry(TELTATRO.CoreKit.Registry.Shared, "LingoDictionaryDatabaseEditor");
			filter.Set("Filter", null);
			using (var lingo = new LingoWindow(mFolder, "The house.")) {
				lingo.Main.OpenEditorForUrl(new Url(Path.Combine(mFolder, "en_de.mcddbf", "en_de.mcddb")));
				var editor = lingo.Main.ContainedEditors.OfType<TELTATRO.LingoEditorKit.LingoDictionaryDatabaseEditor>().Single();
				Assert.True(CommandRouter.TryInvoke(editor, this, new EditNewCommand()));
				// The row that New added is the last one; both of its cells are filled through
				// undoable set operations.
				int added = editor.TargetSegmentTable.RowCount - 1;
				editor.SourceSegmentTable.RunSetOperation(added, "Source", "car");
				editor.TargetSegmentTable.RunSetOperation(added, "Translation", "Auto");
				Assert.True(CommandRouter.TryInvoke(editor, this, new FileSaveCommand()));
				// The row is looked up again by its Source text after the save, not taken from the
				// earlier index.
				int car = editor.SourceSegmentTable.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["Source"].Value == "car").Index;
				editor.TargetSegmentTable.RunSetOperation(car, "Translation", "Wagen");
				Assert.True(CommandRouter.TryInvoke(editor, this, new FileSaveCommand()));
			}
			// After two saves the pair is stored once with the second translation: "Auto" is gone.
			using (var dictionary = (LingoDictionaryDatabaseWrapper)DictionaryDatabaseWrapper.Create(new Url(Path.Combine(mFolder, "en_de.mcddbf"))))
				Assert.Equal(new[] { "Haus", "Wagen" }, Rights(dictionary.Search("*")));
		}

		/// <summary>The same in the Entries page of the dictionary's Properties: saved twice, the pair is stored once; deleted and saved, it is gone.</summary>
		[Fact]
		public void APairChangedAndSavedTwiceInThePropertiesEntriesIsStoredOnceAndDeletedThere() {
			NewDictionary(null).Dispose();
			using (var lingo = new LingoWindow(mFolder, "The house.")) {
				lingo.Main.OpenEditorForUrl(new Url(Path.Combine(mFolder, "en_de.mcddbf", "en_de.mcddb")));
				Assert.True(CommandRouter.TryInvoke(lingo.Main.FindActiveContainedEditor(), this, new FilePropertiesCommand()));
				var properties = (TELTATRO.LingoDatabaseEditorKit.LingoDictionaryDatabaseEditor)lingo.Main.FindActiveContainedEditor();
				// The Entries page is a search page whose grid editor edits the pairs directly.
				properties.PropertiesDialog.ShowPage("Entries");
				var grid = ((SearchDialogPage)properties.PropertiesDialog.CurrentPage).GridViewEditor;
				Assert.True(CommandRouter.TryInvoke(grid, this, new EditNewCommand()));
				// The dictionary was empty, so the new pair is row 0.
				grid.GridView.RunSetOperation(0, "Left", "strap");
				grid.GridView.RunSetOperation(0, "Right", "Riemen");
				Assert.True(CommandRouter.TryInvoke(grid, this, new FileSaveCommand()));
				grid.GridView.RunSetOperation(0, "Right", "Gurt");
				Assert.True(CommandRouter.TryInvoke(grid, this, new FileSaveCommand()));
				// A second wrapper is opened on the folder while the window is still open, to read
				// what the saves stored.
				using (var dictionary = (LingoDictionaryDatabaseWrapper)DictionaryDatabaseWrapper.Create(new Url(Path.Combine(mFolder, "en_de.mcddbf"))))
					Assert.Equal(new[] { "Gurt" }, Rights(dictionary.Search("*")));
				// The only row is selected, deleted and saved through the same grid editor.
				grid.GridView.Rows[0].Selected = true;
				Assert.True(CommandRouter.TryInvoke(grid, this, new EditDeleteCommand()));
				Assert.True(CommandRouter.TryInvoke(grid, this, new FileSaveCommand()));
			}
			using (var dictionary = (LingoDictionaryDatabaseWrapper)DictionaryDatabaseWrapper.Create(new Url(Path.Combine(mFolder, "en_de.mcddbf"))))
				Assert.Empty(Rights(dictionary.Search("*")));
		}

		/// <summary>
		/// Searches the control tree depth-first in child order and returns the first
		/// BaseLingoEditorPaneView, or null if there is none.
		/// </summary>
		static BaseLingoEditorPaneView FindPane(Control c) {
			foreach (Control child in c.Controls) {
				var found = child as BaseLingoEditorPaneView ?? FindPane(child);
				if (found != null)
					return found;
			}
			return null;
		}
	}
}
