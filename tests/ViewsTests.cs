using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoEditorKit;
using TELTATRO.LingoProjectKit;
using TELTATRO.XmlTextKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoMdiEditorKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;
using TELTATRO.XmlKit;
using Xunit;

namespace Tests {
	/// <summary>The rules the topic and page layout editors rest on.</summary>
	public class SegmentRulesTests {
		/// <summary>
		/// Template of a topic whose root declares the MadCap namespace, so that bodies with
		/// MadCap:segment parse; the body goes in through string.Format's {0}, so a body holding a
		/// literal brace would make Format throw instead of loading.
		/// </summary>
		const string Topic = "<html xmlns:MadCap='" + XmlDocumentWrapper.MadCapURI + "'><head><title>Intro</title></head><body>{0}</body></html>";

		/// <summary>
		/// Parses the template around the given body; a malformed body makes LoadXml throw here
		/// rather than in the test's assertions.
		/// </summary>
		static XmlDocument Doc(string body) {
			var doc = new XmlDocument();
			doc.LoadXml(string.Format(Topic, body));
			return doc;
		}

		/// <summary>
		/// Trace: the div only wraps the first p, so the p is the innermost block and its three
		/// sentences become three segments, the middle one keeping its inline b; the second p
		/// already has a segment and keeps just that one; the li's text becomes one segment, and
		/// all appear in document order.
		/// </summary>
		[Fact]
		public void SegmenterWrapsEachSentenceOfTheInnermostBlocksAndLeavesSegmentedOnesAlone() {
			XmlDocument doc = Doc("<div><p>One. Two <b>bold</b>! Three</p></div><p><MadCap:segment>Done.</MadCap:segment></p><ul><li>Item</li></ul>");
			XmlDocument seg = XmlSegmenter.Create("en").Segment(doc);
			// The XPath below uses the MadCap prefix, which has to be registered on a manager of
			// the segmented document's name table or the query throws.
			var nsmgr = new XmlNamespaceManager(seg.NameTable);
			nsmgr.AddNamespace("MadCap", XmlDocumentWrapper.MadCapURI);
			Assert.Equal(new[] { "One.", "Two <b>bold</b>!", "Three", "Done.", "Item" }, seg.SelectNodes("//MadCap:segment", nsmgr).Cast<XmlNode>().Select(n => n.InnerXml));
			// Wrapping adds elements but no text, so the paragraph's plain text stays the same.
			Assert.Equal("One. Two bold! Three", seg.SelectSingleNode("//p").InnerText);
			// Segment returns a new document and leaves its input unwrapped, so the input can
			// still be used afterwards.
			Assert.Empty(doc.SelectNodes("//MadCap:segment[. = 'One.']", nsmgr).Cast<XmlNode>());
			// The head's title is not a body block and gets no segment.
			Assert.Equal("Intro", seg.SelectSingleNode("//title").InnerXml);
			Assert.Null(XmlSegmenter.Create(""));
		}

		/// <summary>
		/// Pairing works by path: each source node's positional XPath is looked up in the target,
		/// and target nodes that no source path reaches are added after all source nodes with a
		/// null SourceNode.
		/// </summary>
		[Fact]
		public void SegmentDataPairEachSourceNodeWithTheTargetNodeAtItsPath() {
			// The union picks the title, every segment and every img alt attribute; paths are
			// built for all three kinds.
			const string xpath = "descendant::head/title | descendant::MadCap:segment | descendant::img/@alt";
			XmlDocument source = Doc("<p><MadCap:segment>A</MadCap:segment><MadCap:segment>B</MadCap:segment></p><img alt='pic'/>");
			XmlDocument target = Doc("<p><MadCap:segment>A-de</MadCap:segment><MadCap:segment>B-de</MadCap:segment><MadCap:segment>C-de</MadCap:segment></p><img alt='Bild'/>");
			// This manager knows the MadCap prefix used in the generated paths, so the same
			// manager can evaluate them against the target.
			var nsmgr = new XmlNodeWrapper(source.DocumentElement).NamespaceManager;
			var data = SegmentDatum.GetSegmentData(xpath, nsmgr, source.DocumentElement, target.DocumentElement).ToList();

			// IsMisaligned is static, so it holds the outcome of the most recent call only; here
			// the target's third segment has no source at its path.
			Assert.True(SegmentDatum.IsMisaligned);
			// Paths are absolute with one-based positions per element step, while attribute steps
			// carry no position; the unmatched third target segment comes last, after the img alt.
			Assert.Equal(new[] { "/html[1]/head[1]/title[1]", "/html[1]/body[1]/p[1]/MadCap:segment[1]", "/html[1]/body[1]/p[1]/MadCap:segment[2]", "/html[1]/body[1]/img[1]/@alt", "/html[1]/body[1]/p[1]/MadCap:segment[3]" },
				data.Select(d => d.SourceXpath));
			Assert.Equal(new[] { "Intro", "A-de", "B-de", "Bild", "C-de" }, data.Select(d => d.TargetNode.InnerText));
			Assert.Null(data.Last().SourceNode);
			// A datum's target node is the node the source path selects in the target, not a copy
			// of it.
			Assert.Same(data[1].TargetNode, target.SelectSingleNode(data[1].SourceXpath, nsmgr));

			// Without a source version nothing pairs.
			data = SegmentDatum.GetSegmentData(xpath, nsmgr, null, target.DocumentElement).ToList();
			Assert.True(data.All(d => d.SourceNode == null));
			// Pairing a document with itself leaves no target node over; ToList enumerates the
			// whole result before the static flag is read, so the flag reflects this call and not
			// the one before.
			SegmentDatum.GetSegmentData(xpath, nsmgr, source.DocumentElement, source.DocumentElement).ToList();
			Assert.False(SegmentDatum.IsMisaligned);
		}
	}

	/// <summary>The Correction Editor and the report viewer, opened from the main window of a project.</summary>
	[Collection("UI")]
	public class ViewerTests : IDisposable {
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own folder under the
		/// temp path and leaves nothing to the next.
		/// </summary>
		readonly string mDir = Path.Combine(Path.GetTempPath(), "viewstest" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// The last message the program showed the user; every prompt overwrites it.
		/// </summary>
		string mSaid;

		/// <summary>
		/// Source and Target match the relative paths written into the project file, and the
		/// responder records each prompt and answers OK so no dialog blocks the test.
		/// </summary>
		public ViewerTests() {
			Directory.CreateDirectory(Path.Combine(mDir, "Source"));
			Directory.CreateDirectory(Path.Combine(mDir, "Target"));
			UserAgent.Responder = (m, b) => { mSaid = m; return DialogResult.OK; };
		}

		/// <summary>
		/// Clearing the static responder stops later tests from writing into this instance; the
		/// folder is deleted with everything the test wrote.
		/// </summary>
		public void Dispose() {
			UserAgent.Responder = null;
			Directory.Delete(mDir, true);
		}

		/// <summary>
		/// The name is relative to the test folder and may include Source or Target, which the
		/// constructor has already created.
		/// </summary>
		string Write(string name, string text) {
			string path = Path.Combine(mDir, name);
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>A main window holding a project (en to de) of the files named, each in Source and in Target.</summary>
		LingoMdiEditor OpenProject(params string[] names) {
			// The project's xml:lang is the target language and SourceLanguage the source; each
			// named file gets a ProjectFile entry pointing into Source and Target with a segment
			// count of one.
			Write("P.liproj", "<LingoProject xml:lang='de' SourceLanguage='en'>" + string.Concat(names.Select(n =>
				"<ProjectFile Source='Source/" + n + "' Target='Target/" + n + "' segmentCount='1'/>")) + "</LingoProject>");
			var main = new LingoMdiEditor();
			var form = new Form { Width = 900, Height = 700 };
			main.Dock = DockStyle.Fill;
			form.Controls.Add(main);
			// The form is shown so the main window and the editors it opens get real handles; the
			// caller disposes the form, which also disposes the main window.
			form.Show();
			main.OpenEditorForUrl(new Url(Path.Combine(mDir, "P.liproj")));
			return main;
		}

		/// <summary>
		/// The source file has an unclosed p, so it is not well-formed XML and has to go through
		/// the text-based Correction Editor first.
		/// </summary>
		[Fact]
		public void CorrectionEditorSavesTheFixedSourceAndCopiesItSegmentedToTheTarget() {
			string source = Write("Source/topic.htm", "<html><body><p>One. Two.</body></html>");
			LingoMdiEditor main = OpenProject("topic.htm");
			try {
				// The translation editor cannot open it: the user is sent to the Correction Editor.
				main.OpenEditorForUrl(new Url(source));
				Assert.Contains("Open With > Text Editor", mSaid);
				Assert.Empty(main.ContainedEditors.OfType<LingoTopicEditor>());

				// OpenAs "fixxml" opens the same file as raw text in a text editor instead of as a
				// topic.
				main.OpenEditorForUrl(new Url(source) { OpenAs = "fixxml" });
				var editor = main.ContainedEditors.OfType<LingoTextEditor>().Single();
				Assert.Equal("<html><body><p>One. Two.</body></html>", editor.TextBox.Text);

				// Broken XML is not copied.
				Assert.False(CommandRouter.TryInvoke(editor, editor, new FileCopyCorrectedToTargetCommand()));
				Assert.False(File.Exists(Path.Combine(mDir, "Target/topic.htm")));

				editor.TextBox.Text = "<html><body><p>One. Two.</p></body></html>";
				// Saving well-formed text also writes the target: it is asserted next to carry the
				// project's target language and one segment per sentence.
				Assert.True(CommandRouter.TryInvoke(editor, editor, new FileSaveCommand()));
				Assert.Contains("reopening it from the file list", mSaid);
				var target = new XmlDocument();
				target.Load(Path.Combine(mDir, "Target/topic.htm"));
				Assert.Equal("de", target.DocumentElement.GetAttribute("xml:lang"));
				Assert.Equal(new[] { "One.", "Two." }, target.GetElementsByTagName("segment", XmlDocumentWrapper.MadCapURI).Cast<XmlNode>().Select(n => n.InnerText));
				// The source is kept segmented as well, so its segments pair with the target's.
				target.Load(source);
				Assert.Equal(new[] { "One.", "Two." }, target.GetElementsByTagName("segment", XmlDocumentWrapper.MadCapURI).Cast<XmlNode>().Select(n => n.InnerText));
			} finally {
				// FindForm returns the form built in OpenProject; disposing it takes the main
				// window and its editors with it.
				main.FindForm().Dispose();
			}
		}

		/// <summary>
		/// The new-project dialog is run headless: it is shown without a modal loop and messages
		/// are pumped until generation ends.
		/// </summary>
		[Fact]
		public void ABrokenTopicOfANewProjectIsFixedFromTheFileListAndThenTranslated() {
			string good = Write("good.htm", "<html><body><p>Fine.</p></body></html>");
			string bad = Write("bad.htm", "<html><body><p>One. Two.</body></html>");
			var generate = new TELTATRO.LingoControlsKit.GenerateDialog("en", "de", new UrlList { new Url(good), new Url(bad) }, mDir, "New");
			generate.Show();
			// Generation is treated as finished when the dialog's cancel button reads Close or the
			// dialog is gone; until then DoEvents keeps the dialog's work running.
			while (!generate.IsDisposed && ((Control)generate.CancelButton).Text != "Close")
				System.Windows.Forms.Application.DoEvents();
			generate.Dispose();
			// The responder captured the warning about the malformed file during generation.
			Assert.Contains("Found malformed XML", mSaid);
			var main = new LingoMdiEditor { Dock = DockStyle.Fill };
			var form = new Form { Width = 900, Height = 700 };
			form.Controls.Add(main);
			form.Show();
			try {
				main.OpenEditorForUrl(generate.NewProjectUrl);
				// The File List pane holds the file browser whose folder tree and list view are
				// driven below.
				var browser = ((TELTATRO.LingoFileBrowserKit.LingoFileBrowserPaneView)main.FindPaneView(LingoMdiEditor.FileListPaneName)).FileBrowser;
				// The File List shows the translation; the broken copy is opened from the Source folder.
				Assert.Equal(new[] { "bad.htm", "good.htm" }, browser.ListView.Items.Cast<ListViewItem>().Select(i => i.Text).OrderBy(t => t));
				TreeNode root = browser.FolderTree.Nodes[0];
				// The root's Source child lists the untouched copies, which is where the broken
				// file has to be fixed.
				browser.FolderTree.SelectedNode = root.Nodes.Cast<TreeNode>().Single(n => n.Text == "Source");
				browser.ListView.Items.Cast<ListViewItem>().Single(i => i.Text == "bad.htm").Selected = true;
				// The extra argument "fixxml" chooses the Correction Editor, as the Open With menu
				// would.
				Assert.True(CommandRouter.TryInvoke(browser, browser, new TELTATRO.FileBrowserKit.FileOpenWithCommand(), "fixxml"));
				var editor = main.ContainedEditors.OfType<LingoTextEditor>().Single();
				editor.TextBox.Text = "<html><body><p>One. Two.</p></body></html>";
				Assert.True(CommandRouter.TryInvoke(editor, editor, new FileSaveCommand()));
				Assert.Contains("reopening it from the file list", mSaid);

				// Back at the root the list shows the translation again, and opening the now fixed
				// file gives a topic editor whose rows are its two sentences.
				browser.FolderTree.SelectedNode = root;
				browser.ListView.Items.Cast<ListViewItem>().Single(i => i.Text == "bad.htm").Selected = true;
				Assert.True(CommandRouter.TryInvoke(browser, browser, new TELTATRO.FileBrowserKit.ViewOpenSelectionCommand()));
				var topic = main.ContainedEditors.OfType<LingoTopicEditor>().Single();
				Assert.Equal(new[] { "One.", "Two." }, topic.SourceSegmentTable.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Source"].Value as string));
			} finally {
				// Disposing the form also disposes the main window it holds.
				form.Dispose();
			}
		}
	}

	/// <summary>The topic, page layout, picture and keyword editors, each on a file of its kind in a project opened in the main window.</summary>
	[Collection("UI")]
	public class FileEditorTests : IDisposable {
		readonly string mDir = Path.Combine(Path.GetTempPath(), "fileedtest" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Every prompt in the order shown; some tests clear it to check only what a later step
		/// says.
		/// </summary>
		readonly List<string> mSaid = new List<string>();
		/// <summary>
		/// The main window of the last Open or OpenFromNewProject call; Dispose closes its form.
		/// </summary>
		LingoMdiEditor mMain;
		/// <summary>
		/// Written into each ProjectFile's segmentCount; a test that needs a different count sets
		/// it before calling Open.
		/// </summary>
		int mSegmentCount = 2;

		public FileEditorTests() {
			Directory.CreateDirectory(Path.Combine(mDir, "Source"));
			Directory.CreateDirectory(Path.Combine(mDir, "Target"));
			// Answering Yes means prompts such as the save question on closing lead to saving.
			UserAgent.Responder = (m, b) => { mSaid.Add(m); return DialogResult.Yes; };
		}

		public void Dispose() {
			UserAgent.Responder = null;
			if (mMain != null)
				mMain.FindForm().Dispose();
			Directory.Delete(mDir, true);
		}

		/// <summary>The same file in Source and Target.</summary>
		string WriteBoth(string name, string text) {
			// Source and target start out identical, so each row's translation starts as its
			// source text.
			File.WriteAllText(Path.Combine(mDir, "Source", name), text);
			File.WriteAllText(Path.Combine(mDir, "Target", name), text);
			return Path.Combine(mDir, "Target", name);
		}

		/// <summary>Opens a project (en to de) of the files named in the main window, then the file at path as File List > Open does.</summary>
		T Open<T>(string path, params string[] names) where T : Editor {
			// The project is written afresh on every call, so a second Open in one test replaces
			// it with the current segment count.
			File.WriteAllText(Path.Combine(mDir, "P.liproj"), "<LingoProject xml:lang='de' SourceLanguage='en'>" + string.Concat(names.Select(n =>
				"<ProjectFile Source='Source/" + n + "' Target='Target/" + n + "' segmentCount='" + mSegmentCount + "'/>")) + "</LingoProject>");
			mMain = new LingoMdiEditor();
			var form = new Form { Width = 1000, Height = 700 };
			mMain.Dock = DockStyle.Fill;
			form.Controls.Add(mMain);
			form.Show();
			mMain.OpenEditorForUrl(new Url(Path.Combine(mDir, "P.liproj")));
			// Opening the target path after the project is the route the File List takes; Single
			// below throws unless exactly one editor of type T was opened.
			mMain.OpenEditorForUrl(new Url(path));
			return mMain.ContainedEditors.OfType<T>().Single();
		}

		/// <summary>
		/// Yields every descendant lazily, depth first, each parent before its children.
		/// </summary>
		static IEnumerable<Control> All(Control c) {
			foreach (Control child in c.Controls) {
				yield return child;
				foreach (Control d in All(child))
					yield return d;
			}
		}

		static string[] Column(DataGridView grid, string column) {
			// Convert.ToString turns a null cell value into an empty string, so empty rows compare
			// as "".
			return grid.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[column].Value)).ToArray();
		}

		/// <summary>Types a translation into a row's segment box and accepts it.</summary>
		static void Translate(LingoEditor editor, int row, string text, bool accepted = true) {
			// Clearing first makes the given row the only selection, so the segment box edits that
			// row; the row index counts within the page shown.
			editor.SourceSegmentTable.ClearSelection();
			editor.SourceSegmentTable.Rows[row].Selected = true;
			// The first pane view found holds the target segment box; all of its text is selected
			// so the insert replaces it.
			var pane = All(editor).OfType<BaseLingoEditorPaneView>().First();
			BoxView box = pane.TargetSegmentEditor.TextControl.BoxView;
			box.SelectText(0, box.DisplayText.Length);
			box.InsertText(text);
			// The command's result is compared with accepted: a text whose marks do not fit the
			// source segment is not accepted.
			Assert.Equal(accepted, CommandRouter.TryInvoke(pane, pane, new EditInsertTranslationMoveDownCommand()));
		}

		/// <summary>
		/// Its rows are the title, the two segments and the img alt, in that order, four in all.
		/// </summary>
		const string TopicText = "<html xmlns:MadCap='" + XmlDocumentWrapper.MadCapURI + "'><head><title>Intro</title></head><body>"
			+ "<p><MadCap:segment>One.</MadCap:segment> <MadCap:segment>Two.</MadCap:segment></p><img src='logo.png' alt='Logo'/></body></html>";

		[Fact]
		public void TopicEditorTranslatesASegmentAndPreviewsTheTranslatedTopic() {
			string target = WriteBoth("topic.htm", TopicText);
			var editor = Open<LingoTopicEditor>(target, "topic.htm");
			Assert.Equal(new[] { "Intro", "One.", "Two.", "Logo" }, Column(editor.SourceSegmentTable, "Source"));
			// Row one is the segment One., the first segment of the saved target.
			Translate(editor, 1, "Eins.");
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
			var doc = new XmlDocument();
			doc.Load(target);
			Assert.Equal("Eins.", doc.GetElementsByTagName("segment", XmlDocumentWrapper.MadCapURI)[0].InnerText);

			// The preview shows the page as LinkLabel text, so the translated sentence can be
			// looked for in their texts.
			var preview = All(editor).OfType<PreviewPaneView>().Single();
			Assert.True(CommandRouter.TryInvoke(editor, editor, new ViewTogglePreviewModeCommand()));
			Assert.True(preview.Visible);
			Assert.Contains("Eins. Two.", string.Join("\n", All(preview).OfType<LinkLabel>().Select(l => l.Text)));
			Assert.True(CommandRouter.TryInvoke(editor, editor, new ViewTogglePreviewModeCommand()));
			Assert.False(preview.Visible);
		}

		[Fact]
		public void SplitAndJoinAreNotEnabledInATopic() {
			var editor = Open<LingoTopicEditor>(WriteBoth("topic.htm", TopicText), "topic.htm");
			// Rows are selected in both tables; split and join must still report disabled in a
			// topic.
			editor.SourceSegmentTable.Rows[1].Selected = editor.TargetSegmentTable.Rows[1].Selected = true;
			Assert.False(CommandRouter.QueryState(mMain, mMain, new EditSplitSegmentCommand(), null, false).Enabled);
			editor.SourceSegmentTable.Rows[2].Selected = true;
			Assert.False(CommandRouter.QueryState(mMain, mMain, new EditJoinSegmentsCommand(), null, false).Enabled);
		}

		[Fact]
		public void RetypingASentenceKeepsTheTranslatedAltAndTitleTextsOfItsElements() {
			string target = WriteBoth("topic.htm", TopicText.Replace("<p><MadCap:segment>One.</MadCap:segment> <MadCap:segment>Two.</MadCap:segment></p><img src='logo.png' alt='Logo'/>",
				"<p><MadCap:segment>See the <img src='t.png' alt='Tower' title='Dusk'/> tower.</MadCap:segment> <MadCap:segment>Read the <a href='r.htm' title='Rules'>rules</a>.</MadCap:segment></p>"));
			var editor = Open<LingoTopicEditor>(target, "topic.htm");
			Assert.Equal(new[] { "Intro", "See the  tower.", "Tower", "Dusk", "Read the rules.", "Rules" }, Column(editor.SourceSegmentTable, "Source"));
			// The alt and title rows are translated before the sentences that hold their elements
			// are retyped.
			Translate(editor, 2, "Torre");
			Translate(editor, 3, "Tramonto");
			Translate(editor, 5, "Regole");
			// A mark like <1/> or <1>…</1> stands for the sentence's element of that number; here
			// <1/> is the img and later <1>…</1> the link.
			Translate(editor, 1, "Vedi la <1/> torre.");
			Translate(editor, 4, "Leggi le <1>regole</1>.");
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
			string saved = File.ReadAllText(target);
			Assert.Contains("Vedi la <img src=\"t.png\" alt=\"Torre\" title=\"Tramonto\" /> torre.", saved);
			Assert.Contains("Leggi le <a href=\"r.htm\" title=\"Regole\">regole</a>.", saved);
			// Indexes two, three and five are the Tower, Dusk and Rules rows.
			Assert.Equal(new[] { "Torre", "Tramonto", "Regole" }, Column(editor.TargetSegmentTable, "Translation").Where((t, i) => i == 2 || i == 3 || i == 5));
		}

		[Fact]
		public void RetypingASentenceWithItsMarksReorderedKeepsEachElementsAltAndTitleTexts() {
			string target = WriteBoth("topic.htm", TopicText.Replace("<p><MadCap:segment>One.</MadCap:segment> <MadCap:segment>Two.</MadCap:segment></p><img src='logo.png' alt='Logo'/>",
				"<p><MadCap:segment>See the <a href='times.htm' title='Winter times'>timetable</a> and the <a href='fares.htm' title='Ticket fares'>fares</a> first.</MadCap:segment></p>"));
			var editor = Open<LingoTopicEditor>(target, "topic.htm");
			Assert.Equal(new[] { "Intro", "See the timetable and the fares first.", "Winter times", "Ticket fares" }, Column(editor.SourceSegmentTable, "Source"));
			Translate(editor, 2, "Orari invernali");
			Translate(editor, 3, "Tariffe dei biglietti");
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
			// In the source, <1> is the timetable link and <2> the fares link, so this translation
			// swaps their order.
			Translate(editor, 1, "Guarda prima le <2>tariffe</2> e l'<1>orario</1>.");
			// A title row edited afterwards reaches its own link.
			Translate(editor, 2, "Orario invernale");
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
			// Each link keeps its href with its own translated title, although their order
			// changed.
			Assert.Contains("Guarda prima le <a href=\"fares.htm\" title=\"Tariffe dei biglietti\">tariffe</a> e l'<a href=\"times.htm\" title=\"Orario invernale\">orario</a>.", File.ReadAllText(target));
			Assert.Equal(new[] { "Orario invernale", "Tariffe dei biglietti" }, Column(editor.TargetSegmentTable, "Translation").Skip(2));
			// A fresh Open reads the saved file, so the title rows are checked as persisted.
			Assert.Equal(new[] { "Orario invernale", "Tariffe dei biglietti" }, Column(Open<LingoTopicEditor>(target, "topic.htm").TargetSegmentTable, "Translation").Skip(2));
		}

		/// <summary>
		/// A sentence with two titled links; its rows are the sentence, then Winter times, then
		/// Ticket fares.
		/// </summary>
		const string Links = "See the <a href='times.htm' title='Winter times'>timetable</a> and the <a href='fares.htm' title='Ticket fares'>fares</a> first.";

		/// <summary>A topic of the given sentences, one segment each, with an img-led sentence last.</summary>
		string WriteTopic(string sentence, int fillers, string target) {
			string body = "<p>" + string.Concat(new[] { sentence }.Concat(Enumerable.Range(1, fillers).Select(i => "Line " + i + ".")).Select(t => "<MadCap:segment>" + t + "</MadCap:segment>"))
				+ "<MadCap:segment>Today compare <img src='new.png' alt='New quay'/> and <img src='old.png' alt='Old quay'/>.</MadCap:segment></p>";
			string path = WriteBoth("topic.htm", TopicText.Replace("<p><MadCap:segment>One.</MadCap:segment> <MadCap:segment>Two.</MadCap:segment></p><img src='logo.png' alt='Logo'/>", body));
			// Only the target file is rewritten with the other sentence, so source and target
			// differ in that one segment.
			if (target != null)
				File.WriteAllText(path, File.ReadAllText(path).Replace(sentence, target));
			return path;
		}

		[Fact]
		public void MarksReorderedAfterAPageTurnKeepEachElementsAltAndTitleTexts() {
			// Rows: title, sentence, two link titles, 100 fillers, the img sentence and two alts,
			// so 1 + 1 + 2 + 100 + 1 + 2 = 107, the count written to the project.
			string target = WriteTopic(Links, 100, null);
			mSegmentCount = 107;
			var editor = Open<LingoTopicEditor>(target, "topic.htm");
			Translate(editor, 2, "Orari invernali");
			Translate(editor, 3, "Tariffe dei biglietti");
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
			// Going to the next page and back again, before the marks are reordered, is the page
			// turn the test name refers to.
			Assert.True(CommandRouter.TryInvoke(editor, editor, new NavigateNextPageCommand()));
			Assert.True(CommandRouter.TryInvoke(editor, editor, new NavigateFirstPageCommand()));
			Translate(editor, 1, "Guarda prima le <2>tariffe</2> e l'<1>orario</1>.");
			// Pages hold a hundred rows, so on page two index four is row 104, the img sentence,
			// and index five is row 105, the New quay alt.
			Assert.True(CommandRouter.TryInvoke(editor, editor, new NavigateNextPageCommand()));
			// <2/> is the old.png img and <1/> the new.png one; the New quay translation must
			// still reach new.png.
			Translate(editor, 4, "Oggi confronta <2/> e <1/>.");
			Translate(editor, 5, "Molo nuovo");
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
			string saved = File.ReadAllText(target);
			Assert.Contains("Guarda prima le <a href=\"fares.htm\" title=\"Tariffe dei biglietti\">tariffe</a> e l'<a href=\"times.htm\" title=\"Orari invernali\">orario</a>.", saved);
			Assert.Contains("Oggi confronta <img src=\"old.png\" alt=\"Old quay\" /> e <img src=\"new.png\" alt=\"Molo nuovo\" />.", saved);
		}

		/// <summary>In a reopened row whose marks a translation reordered, a mark means the source's element, also when it is completed after the row was left.</summary>
		[Fact]
		public void AReopenedReorderedRowsMarksStandForTheSourcesElements() {
			// With no fillers the rows are title, sentence, Winter times, Ticket fares, the img
			// sentence, New quay and Old quay; the target already holds the reordered translation.
			string target = WriteTopic(Links, 0, "Guarda prima le <a href='fares.htm' title='Tariffe dei biglietti'>tariffe</a> e l'<a href='times.htm' title='Orari invernali'>orario</a>.");
			var editor = Open<LingoTopicEditor>(target, "topic.htm");
			// The text lacks mark <1>, so it is not accepted.
			Translate(editor, 1, "Guarda le <2>tariffe</2>.", false);
			editor.SourceSegmentTable.ClearSelection();
			// Selecting row four, the img sentence, leaves the sentence row before it is
			// completed.
			editor.SourceSegmentTable.Rows[4].Selected = true;
			Translate(editor, 1, "Guarda le <2>tariffe</2> e l'<1>orario</1>.");
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
			Assert.Contains("Guarda le <a href=\"fares.htm\" title=\"Tariffe dei biglietti\">tariffe</a> e l'<a href=\"times.htm\" title=\"Orari invernali\">orario</a>.", File.ReadAllText(target));
		}

		[Fact]
		public void TopicPreviewIsRefusedFromFiveHundredSegments() {
			mSegmentCount = 500;
			// The project claims 500 segments, which makes the editor warn that the topic is too
			// big and disable the preview.
			var editor = Open<LingoTopicEditor>(WriteBoth("topic.htm", TopicText), "topic.htm");
			Assert.Contains(mSaid, m => m.Contains("too big"));
			Assert.False(CommandRouter.QueryState(editor, editor, new ViewTogglePreviewModeCommand(), null, false).Enabled);
		}

		[Fact]
		public void TopicSegmentsMissingFromTheTargetLeaveTheOtherRowsOnTheirOwnSegments() {
			// The source has Two. inside a div that the target lacks, so the target has no node at
			// Two.'s path.
			string body = "<p><MadCap:segment>One.</MadCap:segment></p>{0}<p><MadCap:segment>Three.</MadCap:segment></p>";
			File.WriteAllText(Path.Combine(mDir, "Source", "topic.htm"), TopicText.Replace("<p><MadCap:segment>One.</MadCap:segment> <MadCap:segment>Two.</MadCap:segment></p>",
				string.Format(body, "<div><p><MadCap:segment>Two.</MadCap:segment></p></div>")));
			string target = Path.Combine(mDir, "Target", "topic.htm");
			File.WriteAllText(target, TopicText.Replace("<p><MadCap:segment>One.</MadCap:segment> <MadCap:segment>Two.</MadCap:segment></p>", string.Format(body, "")));
			var editor = Open<LingoTopicEditor>(target, "topic.htm");
			// Two. gets no row, and Three. keeps row two instead of shifting onto another segment.
			Assert.Equal(new[] { "Intro", "One.", "Three.", "Logo" }, Column(editor.SourceSegmentTable, "Source"));
			Translate(editor, 2, "Drei.");
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
			var doc = new XmlDocument();
			doc.Load(target);
			Assert.Equal(new[] { "One.", "Drei." }, doc.GetElementsByTagName("segment", XmlDocumentWrapper.MadCapURI).Cast<XmlNode>().Select(n => n.InnerText));
		}

		[Fact]
		public void PageLayoutEditorTranslatesItsSegmentsAndImageTexts() {
			// Rows are the header sentence, then the img alt and title inside it.
			string target = WriteBoth("layout.flpgl", "<CatapultPageLayout xmlns:MadCap='" + XmlDocumentWrapper.MadCapURI + "'><Frame>"
				+ "<html xmlns='http://www.w3.org/1999/xhtml'><body><p><MadCap:segment>Page header <img src='a.png' alt='Logo' title='Company'/></MadCap:segment></p></body></html></Frame></CatapultPageLayout>");
			// A localized picture in the target keeps its rows, also after an element the source lacks.
			File.WriteAllText(target, File.ReadAllText(target).Replace("a.png", "a_de.png").Replace("header <", "header <b>Jetzt</b> <"));
			var editor = Open<LingoPageLayoutEditor>(target, "layout.flpgl");
			Assert.Equal(new[] { "Page header", "Logo", "Company" }, Column(editor.SourceSegmentTable, "Source"));
			// <1/> is the img; the target's extra b is not a mark of the source sentence.
			Translate(editor, 0, "Kopfzeile <1/>");
			Translate(editor, 1, "Firmenlogo");
			// The alt typed after its sentence is among the pairs that Upload this file sends.
			Assert.Contains(editor.Translations, t => t.TargetSegment.DisplayString == "Firmenlogo");
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
			string saved = File.ReadAllText(target);
			Assert.Contains(">Kopfzeile <img", saved);
			Assert.Contains("src=\"a_de.png\" alt=\"Firmenlogo\"", saved);
		}

		[Fact]
		public void APageLayoutWhoseSourceIsMissingOpensWithNoRows() {
			string target = WriteBoth("layout.flpgl", "<CatapultPageLayout xmlns:MadCap='" + XmlDocumentWrapper.MadCapURI + "'><Frame><html xmlns='http://www.w3.org/1999/xhtml'><body><p><MadCap:segment>Page header</MadCap:segment></p></body></html></Frame></CatapultPageLayout>");
			File.Delete(Path.Combine(mDir, "Source", "layout.flpgl"));
			Assert.Empty(Column(Open<LingoPageLayoutEditor>(target, "layout.flpgl").SourceSegmentTable, "Source"));
		}

		[Fact]
		public void KeywordEditorsOpenFromTheViewMenuAndTranslateTheProjectsMaps() {
			// The concept element in the topic is where the concept map's Setup entry comes from.
			string target = WriteBoth("topic.htm", TopicText.Replace("<body>", "<body><MadCap:concept term='Setup'/>"));
			Directory.CreateDirectory(Path.Combine(mDir, "Data"));
			// The index map lives in Data under the project's name; its only entry has no
			// translation yet.
			File.WriteAllText(Path.Combine(mDir, "Data", "P.liindex"), "<IndexMap><Entry><Key>Printing</Key><NewValue/></Entry></IndexMap>");
			File.WriteAllText(Path.Combine(mDir, "Data", "P.liconcept"), "<ConceptMap><Entry><Key>Install</Key><NewValue/></Entry></ConceptMap>");
			Open<LingoTopicEditor>(target, "topic.htm");

			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new ViewOpenIndexEditorCommand()));
			// The opened editor becomes the active one, titled Keywords.
			var index = (LingoIndexEditor)mMain.FindActiveContainedEditor();
			Assert.Equal("Keywords", index.Title);
			Assert.Equal(new[] { "Printing" }, Column(index.SourceSegmentTable, "Source"));
			Translate(index, 0, "Drucken");
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
			// Saving the index editor writes the translation into the entry's NewValue.
			Assert.Contains("<NewValue>Drucken</NewValue>", File.ReadAllText(Path.Combine(mDir, "Data", "P.liindex")));

			// The concept map takes the topics' concept terms in first.
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new ViewOpenConceptEditorCommand()));
			var concepts = (LingoConceptEditor)mMain.FindActiveContainedEditor();
			Assert.Equal(new[] { "Install", "Setup" }, Column(concepts.SourceSegmentTable, "Source"));
		}

		[Fact]
		public void ClosingTheIndexEditorWritesItsTranslationsIntoTheTopicsWhoseOpenEditorKeepsThem() {
			// The topic holds a keyword element whose term the index map translates.
			string target = WriteBoth("topic.htm", TopicText.Replace("<body>", "<body><MadCap:keyword term='Printing'/>"));
			Directory.CreateDirectory(Path.Combine(mDir, "Data"));
			File.WriteAllText(Path.Combine(mDir, "Data", "P.liindex"), "<IndexMap><Entry><Key>Printing</Key><NewValue/></Entry></IndexMap>");
			Open<LingoTopicEditor>(target, "topic.htm");
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new ViewOpenIndexEditorCommand()));
			var index = (LingoIndexEditor)mMain.FindActiveContainedEditor();
			Translate(index, 0, "Drucken");
			// Asked to save, the answer is Yes.
			Assert.True(mMain.CloseEditor(index));
			Assert.Contains("term=\"Drucken\"", File.ReadAllText(target));

			// The topic's open editor does not write the old keyword back.
			var topic = mMain.ContainedEditors.OfType<LingoTopicEditor>().Single();
			// Row one is the segment One.; saving the topic must keep the keyword term the index
			// editor wrote rather than the text it loaded.
			Translate(topic, 1, "Eins.");
			Assert.True(CommandRouter.TryInvoke(topic, topic, new FileSaveCommand()));
			Assert.Contains("term=\"Drucken\"", File.ReadAllText(target));
			Assert.Contains(">Eins.</MadCap:segment>", File.ReadAllText(target));

			// Closing the project with the index editor open before it (nothing saved there) asks
			// about the changed topic; No leaves it unsaved, and no topics are updated.
			Assert.True(mMain.CloseEditor(topic));
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new ViewOpenIndexEditorCommand()));
			mMain.OpenEditorForUrl(new Url(target));
			Translate(mMain.ContainedEditors.OfType<LingoTopicEditor>().Single(), 1, "Zwei.");
			mSaid.Clear();
			// From here every prompt is answered No.
			UserAgent.Responder = (m, b) => { mSaid.Add(m); return DialogResult.No; };
			mMain.CloseCurrentProject();
			// Only the changed topic is asked about, so the index editor writes nothing into
			// topics on this close.
			Assert.Equal(new[] { "Save changes to topic.htm?" }, mSaid);
			Assert.DoesNotContain("Zwei.", File.ReadAllText(target));
		}

		[Fact]
		public void ASecondUpdateTopicsWritesAChangedKeywordTranslation() {
			// The term holds two keywords separated by a semicolon; each is translated on its own
			// and joined again.
			string target = WriteBoth("topic.htm", TopicText.Replace("<body>", "<body><MadCap:keyword term='Login;Export'/>"));
			Directory.CreateDirectory(Path.Combine(mDir, "Data"));
			File.WriteAllText(Path.Combine(mDir, "Data", "P.liindex"), "<IndexMap><Entry><Key>Login</Key><NewValue>Anmeldung</NewValue></Entry>"
				+ "<Entry><Key>Export</Key><NewValue>Ausfuhr</NewValue></Entry></IndexMap>");
			Open<LingoTopicEditor>(target, "topic.htm");
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new ProjectUpdateTopicsCommand()));
			Assert.Contains("term=\"Anmeldung;Ausfuhr\"", File.ReadAllText(target));

			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new ViewOpenIndexEditorCommand()));
			// Row one is the Export entry; Update Topics uses the saved map, so Save comes first.
			Translate((LingoIndexEditor)mMain.FindActiveContainedEditor(), 1, "Datenexport");
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new ProjectUpdateTopicsCommand()));
			Assert.Contains("term=\"Anmeldung;Datenexport\"", File.ReadAllText(target));
			// The message counts the topics written, one here.
			Assert.Equal("The keywords and concepts of 1 topics were updated.", mSaid.Last());
		}

		[Fact]
		public void UpdateTopicsWritesTheSavedKeywordsAndNoDropsTheIndexEditorsEdits() {
			string target = WriteBoth("topic.htm", TopicText.Replace("<body>", "<body><MadCap:keyword term='Login'/>"));
			Directory.CreateDirectory(Path.Combine(mDir, "Data"));
			File.WriteAllText(Path.Combine(mDir, "Data", "P.liindex"), "<IndexMap><Entry><Key>Login</Key><NewValue>Anmeldung</NewValue></Entry></IndexMap>");
			Open<LingoTopicEditor>(target, "topic.htm");
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new ViewOpenIndexEditorCommand()));
			var index = (LingoIndexEditor)mMain.FindActiveContainedEditor();
			// The edit stays unsaved, so Update Topics writes the translation already in the saved
			// map.
			Translate(index, 0, "Einloggen");
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new ProjectUpdateTopicsCommand()));
			Assert.Contains("term=\"Anmeldung\"", File.ReadAllText(target));

			// No at the close discards the edit, so reopening shows the saved translation again.
			UserAgent.Responder = (m, b) => { mSaid.Add(m); return DialogResult.No; };
			Assert.True(mMain.CloseEditor(index));
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new ViewOpenIndexEditorCommand()));
			Assert.Equal(new[] { "Anmeldung" }, Column(((LingoIndexEditor)mMain.FindActiveContainedEditor()).TargetSegmentTable, "Translation"));
		}

		[Fact]
		public void UpdateTopicsPassesOverATopicWhoseSourceIsMissing() {
			string text = TopicText.Replace("<body>", "<body><MadCap:keyword term='Login'/>");
			WriteBoth("gone.htm", text);
			File.Delete(Path.Combine(mDir, "Source", "gone.htm"));
			string target = WriteBoth("topic.htm", text);
			Directory.CreateDirectory(Path.Combine(mDir, "Data"));
			File.WriteAllText(Path.Combine(mDir, "Data", "P.liindex"), "<IndexMap><Entry><Key>Login</Key><NewValue>Anmeldung</NewValue></Entry></IndexMap>");
			// gone.htm is in the project but has no source file; Update Topics skips it and still
			// writes topic.htm.
			Open<LingoTopicEditor>(target, "gone.htm", "topic.htm");
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new ProjectUpdateTopicsCommand()));
			Assert.Contains("term=\"Anmeldung\"", File.ReadAllText(target));
			Assert.Equal("The keywords and concepts of 1 topics were updated.", mSaid.Last());
		}

		/// <summary>Clicks the link to href in a page shown as text (Mono's browser renders nothing).</summary>
		static void ClickLink(Control view, string href) {
			// The link whose LinkData equals href is clicked; a missing link throws instead of
			// passing silently.
			foreach (LinkLabel label in All(view).OfType<LinkLabel>())
				foreach (LinkLabel.Link link in label.Links)
					if ((string)link.LinkData == href) {
						// LinkLabel has no public way to click one link, so the protected
						// OnLinkClicked is called through reflection, which raises LinkClicked as
						// a user's click would.
						typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
							.Invoke(label, new object[] { new LinkLabelLinkClickedEventArgs(link) });
						return;
					}
			throw new InvalidOperationException("no link to " + href);
		}

		[Fact]
		public void ReportViewerShowsAReportWhoseLinksOpenProjectFilesInTheirEditors() {
			// The topic is written so the project translates it and its link leads into the topic
			// editor.
			WriteBoth("topic.htm", TopicText);
			File.WriteAllText(Path.Combine(mDir, "more.html"), "<html><body><p>Totals</p></body></html>");
			string report = Path.Combine(mDir, "report.html");
			File.WriteAllText(report, "<html><body><h1>Statistics</h1><p><a href='Target/topic.htm'>topic.htm</a> 2 segments</p><p><a href='more.html'>More</a></p></body></html>");
			var viewer = Open<LingoReportViewer>(report, "topic.htm");
			Assert.Contains("Statistics", All(viewer).OfType<LinkLabel>().Select(l => l.Text));

			ClickLink(viewer, "Target/topic.htm");
			var topic = (LingoTopicEditor)mMain.FindActiveContainedEditor();
			// A link to a project file opens it in its own editor, and the viewer still shows the
			// report.
			Assert.Equal(Path.Combine(mDir, "Target", "topic.htm"), topic.CurrentUrl.ToString());
			Assert.Contains("Statistics", All(viewer).OfType<LinkLabel>().Select(l => l.Text));

			// A page the project does not translate opens in the viewer itself.
			ClickLink(viewer, "more.html");
			Assert.Equal(new[] { "Totals" }, All(viewer).OfType<LinkLabel>().Select(l => l.Text));
		}

		/// <summary>The back color a cell is painted with (after the grid's CellFormatting).</summary>
		static Color PaintedBackColor(DataGridViewCell cell) {
			// GetFormattedValue is internal; it raises CellFormatting, which can swap the style
			// passed by reference, and args[2] holds the style afterwards.
			var style = cell.InheritedStyle;
			var args = new object[] { cell.Value, cell.RowIndex, style, null, null, DataGridViewDataErrorContexts.Display };
			// The parameter types must match exactly, including the by-ref style, or GetMethod
			// returns null and Invoke throws.
			typeof(DataGridViewCell).GetMethod("GetFormattedValue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null,
				new[] { typeof(object), typeof(int), typeof(DataGridViewCellStyle).MakeByRefType(), typeof(System.ComponentModel.TypeConverter), typeof(System.ComponentModel.TypeConverter), typeof(DataGridViewDataErrorContexts) }, null)
				.Invoke(cell, args);
			return ((DataGridViewCellStyle)args[2]).BackColor;
		}

		[Fact]
		public void GridColorsToggleBetweenPlainTextAndTheStatusColors() {
			var editor = Open<LingoTopicEditor>(WriteBoth("topic.htm", TopicText), "topic.htm");
			Translate(editor, 1, "Eins.");
			DataGridViewCell cell = editor.TargetSegmentTable["Translation", 1];
			// The status color is stored in the cell's own style once the row is translated.
			Color approved = cell.Style.BackColor;
			Assert.NotEqual(Color.White.ToArgb(), approved.ToArgb());
			Assert.Equal(approved, PaintedBackColor(cell));

			var toggle = new ViewToggleGridViewColorsCommand();
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, toggle));
			Assert.True(CommandRouter.QueryState(mMain, mMain, toggle, null, false).Checked);
			// With the toggle on, formatting paints white while the stored style keeps the status
			// color, so toggling back restores it.
			Assert.Equal(Color.White, PaintedBackColor(cell));
			Assert.Equal(approved, cell.Style.BackColor);
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, toggle));
			Assert.Equal(approved, PaintedBackColor(cell));
		}

		static void WriteImage(string path, Color color) {
			// A 120 by 40 bitmap of one color, saved as PNG.
			using (var bmp = new Bitmap(120, 40)) {
				using (Graphics g = Graphics.FromImage(bmp))
					g.Clear(color);
				bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
			}
		}

		/// <summary>Answers the next file dialog with a file name (Mono's file dialog is a form of the program).</summary>
		static void AnswerFileDialog(string fileName) {
			// The file dialog is modal, so this has to be called before the command that opens it:
			// the timer keeps ticking inside the dialog's message loop.
			var timer = new Timer { Interval = 200 };
			timer.Tick += (s, e) => {
				// A form qualifies by the type name DialogForm and is answered only once it has
				// both a file name box and an Open or Save button.
				foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "DialogForm").ToList()) {
					// The exact ComboBox type with DropDown style is the editable file name box,
					// not a derived or list-only one.
					var name = All(form).OfType<ComboBox>().FirstOrDefault(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
					// Mnemonic ampersands are removed before comparing the button text.
					var open = All(form).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "Open" || b.Text.Replace("&", "") == "Save");
					if (name == null || open == null)
						continue;
					// The timer stops at the first answer; until then it keeps polling every 200
					// ms.
					timer.Stop();
					name.Text = fileName;
					open.PerformClick();
					return;
				}
			};
			timer.Start();
		}

		/// <summary>Makes a project (en to de) of the file with the New Project dialog, opens it in the main window and then the file from the File List.</summary>
		T OpenFromNewProject<T>(string file) where T : Editor {
			// The project is named New and written under the test folder, which gives the
			// New.lingo folder checked later.
			var generate = new TELTATRO.LingoControlsKit.GenerateDialog("en", "de", new UrlList { new Url(file) }, mDir, "New");
			generate.Show();
			while (!generate.IsDisposed && ((Control)generate.CancelButton).Text != "Close")
				System.Windows.Forms.Application.DoEvents();
			generate.Dispose();
			mMain = new LingoMdiEditor { Dock = DockStyle.Fill };
			var form = new Form { Width = 1000, Height = 700 };
			form.Controls.Add(mMain);
			form.Show();
			mMain.OpenEditorForUrl(generate.NewProjectUrl);
			var browser = ((TELTATRO.LingoFileBrowserKit.LingoFileBrowserPaneView)mMain.FindPaneView(LingoMdiEditor.FileListPaneName)).FileBrowser;
			// The list shows the project's translation files, so the file is found by its name.
			browser.ListView.Items.Cast<ListViewItem>().Single(i => i.Text == Path.GetFileName(file)).Selected = true;
			Assert.True(CommandRouter.TryInvoke(browser, browser, new TELTATRO.FileBrowserKit.ViewOpenSelectionCommand()));
			return mMain.ContainedEditors.OfType<T>().Single();
		}

		[Fact]
		public void ANewProjectTakesAPageLayoutWhoseTargetOpensInThePageLayoutEditor() {
			string layout = Path.Combine(mDir, "layout.flpgl");
			// The page layout has no MadCap segments; the new project makes one row of its
			// sentence.
			File.WriteAllText(layout, "<CatapultPageLayout><Frame><html xmlns='http://www.w3.org/1999/xhtml'><body><p>Page header.</p></body></html></Frame></CatapultPageLayout>");
			var editor = OpenFromNewProject<LingoPageLayoutEditor>(layout);
			Assert.Equal(Path.Combine(mDir, "New.lingo", "Target", "layout.flpgl"), editor.CurrentUrl.ToFileSystemPath());
			Assert.Equal(new[] { "Page header." }, Column(editor.SourceSegmentTable, "Source"));
		}

		[Fact]
		public void APageLayoutWhoseAltTextsPassAHundredRowsHasTwoPagesAndItsLastRowCanBeTranslated() {
			string layout = Path.Combine(mDir, "layout.flpgl");
			// One sentence plus 120 alt texts gives 121 rows; with a hundred rows to a page that
			// makes two pages.
			File.WriteAllText(layout, "<CatapultPageLayout><Frame><html xmlns='http://www.w3.org/1999/xhtml'><body><p>Pictures.</p>"
				+ string.Concat(Enumerable.Range(1, 120).Select(i => "<img src='" + i + ".png' alt='Picture " + i + "'/>")) + "</body></html></Frame></CatapultPageLayout>");
			var editor = OpenFromNewProject<LingoPageLayoutEditor>(layout);
			Assert.Equal(2, editor.PageCount);
			Assert.True(CommandRouter.TryInvoke(editor, editor, new NavigateLastPageCommand()));
			// On the last page, index twenty is row 120, the 121st row, which is Picture 120's
			// alt.
			Translate(editor, 20, "Bild 120");
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
			Assert.Contains("src=\"120.png\" alt=\"Bild 120\"", File.ReadAllText(editor.CurrentUrl.ToFileSystemPath()));
		}

		[Fact]
		public void ATopicInTheXhtmlNamespaceIsPagedByTheRowsItsEditorShows() {
			string topic = Path.Combine(mDir, "berth.htm");
			// Unlike the page layout, this topic is in the XHTML namespace; only its sentence
			// becomes a row, so one page.
			File.WriteAllText(topic, "<html xmlns='http://www.w3.org/1999/xhtml'><body><p>Berths.</p>"
				+ string.Concat(Enumerable.Range(1, 120).Select(i => "<img src='" + i + ".png' alt='Berth " + i + "'/>")) + "</body></html>");
			var editor = OpenFromNewProject<LingoTopicEditor>(topic);
			Assert.Equal(new[] { "Berths." }, Column(editor.SourceSegmentTable, "Source"));
			Assert.Equal(1, editor.PageCount);
		}

		[Fact]
		public void PictureEditorTranslatesTheTextLayerPreviewsAndReplacesTheBackground() {
			string image = Path.Combine(mDir, "shot.png");
			WriteImage(image, Color.Blue);
			// The props file sits beside the image and holds the text layer, whose text becomes
			// the only row.
			File.WriteAllText(image + ".props", "<ImageProperties><TextLayer X='4' Y='4'>Click here</TextLayer></ImageProperties>");
			var editor = OpenFromNewProject<LingoPictureEditor>(image);
			string target = editor.CurrentUrl.ToFileSystemPath();
			Assert.Equal(new[] { "Click here" }, Column(editor.SourceSegmentTable, "Source"));
			Translate(editor, 0, "Hier klicken");
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
			// The translation is saved in an XLIFF file beside the target image.
			Assert.Contains(">Hier klicken</target>", File.ReadAllText(target + ".xlf"));

			// The preview draws the translation over the background: the target is no longer the plain source.
			var preview = All(editor).OfType<PreviewPaneView>().Single();
			Assert.True(CommandRouter.TryInvoke(editor, editor, new ViewTogglePreviewModeCommand()));
			Assert.True(preview.Visible);
			Assert.Single(All(preview).OfType<PictureBox>().Where(p => p.Image != null));
			Assert.NotEqual(File.ReadAllBytes(image), File.ReadAllBytes(target));
			// The text is drawn near the top left, so the last, bottom right pixel still shows the
			// blue background.
			Assert.Equal(Color.Blue.ToArgb(), Pixels(target).Last());
			Assert.Contains(Pixels(target), p => p != Color.Blue.ToArgb());

			// An edit made after the preview is switched off reaches the file at Save.
			Assert.True(CommandRouter.TryInvoke(editor, editor, new ViewTogglePreviewModeCommand()));
			Translate(editor, 0, "Hier tippen");
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveCommand()));
			Assert.Contains(">Hier tippen</target>", File.ReadAllText(target + ".xlf"));
			Assert.True(CommandRouter.TryInvoke(editor, editor, new ViewTogglePreviewModeCommand()));

			string localized = Path.Combine(mDir, "localized.png");
			WriteImage(localized, Color.Red);
			// The dialog answer is set before the command opens the dialog.
			AnswerFileDialog(localized);
			Assert.True(CommandRouter.TryInvoke(editor, editor, new FileReplaceBackgroundImageCommand()));
			// The new background is red, and the preview still shows one picture.
			Assert.Equal(Color.Red.ToArgb(), Pixels(target).Last());
			Assert.Single(All(preview).OfType<PictureBox>().Where(p => p.Image != null));

			// Save To writes the picture's property file, as Save does, beside another image.
			string copy = Path.Combine(mDir, "copy.png");
			AnswerFileDialog(copy);
			Assert.True(CommandRouter.TryInvoke(mMain, mMain, new FileSaveToCommand()));
			// The props file written beside the copy equals the target's.
			Assert.Equal(File.ReadAllText(target + ".props"), File.ReadAllText(copy + ".props"));

			// The chosen background goes with the project: the picture still opens once it is gone.
			File.Delete(localized);
			Assert.True(mMain.CloseEditor(editor));
			mMain.OpenEditorForUrl(new Url(target));
			Assert.Equal(new[] { "Hier tippen" }, Column(mMain.ContainedEditors.OfType<LingoPictureEditor>().Single().TargetSegmentTable, "Translation"));
			Assert.Equal(Color.Red.ToArgb(), Pixels(target).Last());
		}

		static int[] Pixels(string path) {
			// Loading from a copy in memory leaves the file unlocked for later writes; pixels are
			// listed row by row, so the last is the bottom right one.
			using (var bmp = new Bitmap(new MemoryStream(File.ReadAllBytes(path))))
				return Enumerable.Range(0, bmp.Width * bmp.Height).Select(i => bmp.GetPixel(i % bmp.Width, i / bmp.Width).ToArgb()).ToArray();
		}
	}
}
