/*
 * UI tests for creating and opening projects. They drive the new-project wizard page by page, run
 * the generate dialog until its background work ends, write a project to disk by hand and open it
 * in an MDI editor hosted in a plain form, and check that Getting Started passes its choices to
 * the wizard. Each test instance gets its own temporary folder with an "in" subfolder for source
 * files; the constructor creates it and Dispose deletes it with everything the tests generated.
 * Tests that expect a message set UserAgent.Responder to capture the text, and reset it to null in
 * a finally block so the capture does not reach later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoControlsKit;
using TELTATRO.LingoFileBrowserKit;
using TELTATRO.LingoMdiEditorKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoProjectEditorKit;
using TELTATRO.LingoProjectKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.XmlKit;
using Xunit;

namespace Tests {
	/// <summary>
	/// Belonging to the shared "UI" collection keeps these tests from running at the same time as
	/// the other UI classes, which use the same static responder, shared registry settings and
	/// open-form list.
	/// </summary>
	[Collection("UI")]
	public class ProjectTests : IDisposable {
		/// <summary>
		/// A new GUID in the name keeps the folders of separate instances and runs apart; the "N"
		/// format gives the GUID as hex digits without dashes.
		/// </summary>
		readonly string mDir = Path.Combine(Path.GetTempPath(), "projtest" + Guid.NewGuid().ToString("N"));

		public ProjectTests() {
			Directory.CreateDirectory(Path.Combine(mDir, "in"));
		}

		public void Dispose() {
			Directory.Delete(mDir, true);
		}

		/// <summary>
		/// Writes a source file into the "in" folder and returns its full path. The name may
		/// include a subfolder such as "sub/a.htm", which must already exist.
		/// </summary>
		string Write(string name, string text) {
			string path = Path.Combine(mDir, "in", name);
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>
		/// Searches all descendants for a control with that name and casts it. First throws if
		/// there is none, so a renamed control makes the test fail here.
		/// </summary>
		static T Find<T>(Control parent, string name) where T : Control {
			return (T)parent.Controls.Find(name, true).First();
		}

		/// <summary>
		/// Walks the wizard's three input pages in order. Accept stays disabled until the Finish
		/// page is reached. The target combo starts at the remembered default, or "ja" when none is
		/// stored, and accepting writes the chosen target back under that same key.
		/// </summary>
		[Fact]
		public void WizardCollectsFilesLanguagesNameAndFolderAndRemembersTheLanguages() {
			string txt = Write("notes.txt", "Hello.");
			var wizard = new NewProjectWizardDialog();
			wizard.Show();
			try {
				Assert.False(((Button)wizard.AcceptButton).Enabled);
				var start = wizard.FindPage("Start");
				Find<ListBox>(start, "attribute_SourceFiles").Items.Add(txt);
				// The list was changed directly rather than through the page's own buttons, so the
				// page is told to refresh before GoNext checks its input.
				start.UpdateUI(null);
				wizard.GoNext();
				var lang = wizard.CurrentPage;
				Assert.Equal(Registry.Shared.GetString("DefaultLanguages/TargetLanguage", "ja"), Find<ComboBox>(lang, "attribute_TargetLanguage").SelectedValue);
				Find<ComboBox>(lang, "attribute_SourceLanguage").SelectedValue = "en";
				Find<ComboBox>(lang, "attribute_TargetLanguage").SelectedValue = "de";
				wizard.GoNext();
				Find<TextBox>(wizard.CurrentPage, "attribute_Name").Text = "Manual";
				Find<TextBox>(wizard.CurrentPage, "attribute_Folder").Text = mDir;
				wizard.GoNext();
				Assert.Equal("Finish", wizard.CurrentPageName);
				Assert.True(((Button)wizard.AcceptButton).Enabled);
				((Button)wizard.AcceptButton).PerformClick();

				Assert.Equal(DialogResult.OK, wizard.DialogResult);
				Assert.Equal(new[] { txt }, wizard.SourceFiles.Select(u => u.ToString()));
				Assert.Equal("en", wizard.SourceLanguage);
				Assert.Equal("de", wizard.TargetLanguage);
				Assert.Equal("Manual", wizard.Name);
				Assert.Equal(mDir, wizard.Folder);
				Assert.Equal("de", Registry.Shared.GetString("DefaultLanguages/TargetLanguage", null));
			} finally {
				wizard.Dispose();
			}
		}

		/// <summary>
		/// GoNext with required input missing warns and stays on the current page. Then a file in a
		/// subfolder is added first, so that subfolder becomes the root, followed by a file in its
		/// parent folder. The warning names both the refused file and the root, and the refused
		/// file is not rewritten.
		/// </summary>
		[Fact]
		public void WizardStaysOnAPageWhoseInputIsMissing() {
			string warned = null;
			// Records the warning instead of showing a message box; answering OK lets the wizard
			// go on.
			UserAgent.Responder = (m, b) => { warned = m; return DialogResult.OK; };
			var wizard = new NewProjectWizardDialog();
			wizard.Show();
			try {
				wizard.GoNext();
				Assert.Equal("Start", wizard.CurrentPageName);
				Assert.Contains("files to translate", warned);
				// The first file's folder is the project's root: a file above it is refused and left as it is.
				Directory.CreateDirectory(Path.Combine(mDir, "in", "sub"));
				string top = Write("top.htm", "<html><body><p>Top.</p></body></html>");
				var files = Find<ListBox>(wizard.CurrentPage, "attribute_SourceFiles").Items;
				files.Add(Write("sub/a.htm", "<html><body><p>A.</p></body></html>"));
				files.Add(top);
				wizard.CurrentPage.UpdateUI(null);
				wizard.GoNext();
				Assert.Equal("Start", wizard.CurrentPageName);
				Assert.Contains(top, warned);
				Assert.Contains(Path.Combine(mDir, "in", "sub"), warned);
				Assert.Equal("<html><body><p>Top.</p></body></html>", File.ReadAllText(top));
			} finally {
				// Reset in finally so a failed assertion does not leave the capturing responder
				// installed.
				UserAgent.Responder = null;
				wizard.Dispose();
			}
		}

		/// <summary>A project creation dialog that notes when its background work is over.</summary>
		class Generate : GenerateDialog {
			/// <summary>
			/// Set only after the base handler returns, so when RunToEnd sees it, the dialog's own
			/// end-of-work handling has already run.
			/// </summary>
			public bool Finished;

			/// <summary>
			/// Fixes the languages to en and de; the base constructor takes the folder before the
			/// name.
			/// </summary>
			public Generate(UrlList files, string name, string folder) : base("en", "de", files, folder, name) {
			}

			protected override void OnBackgroundThreadFinished(EventArgs e) {
				base.OnBackgroundThreadFinished(e);
				Finished = true;
			}

			/// <summary>
			/// Pumps messages in 5 ms steps while the test thread waits, so the dialog's window
			/// keeps working until Finished is set or 60 seconds pass. The final assertion turns a
			/// timeout into a failed test instead of a hang.
			/// </summary>
			public void RunToEnd() {
				Show();
				DateTime until = DateTime.UtcNow.AddSeconds(60);
				while (!Finished && DateTime.UtcNow < until) {
					System.Windows.Forms.Application.DoEvents();
					System.Threading.Thread.Sleep(5);
				}
				Assert.True(Finished);
			}

			public IEnumerable<string> Errors {
				get { return OutputControl.ErrorPage.Entries.Select(o => o.ToString()); }
			}
		}

		/// <summary>File > New Project's end: the project is made from a text file and a topic and becomes the current one.</summary>
		[Fact]
		public void ANewProjectFromATextFileAndATopicBecomesTheCurrentProject() {
			// The sources are a text file of two paragraphs and an HTML topic. The topic has a
			// namespaced keyword element whose term attribute lists two index entries separated by
			// ';'.
			var files = new UrlList { new Url(Write("notes.txt", "First line.\n\nSecond line.\n")),
				new Url(Write("topic.htm", "<html xmlns:a='urn:a'><body><h1>Title</h1><p>One. Two.</p><p>Bad &amp; good <b>bold</b>.<a:keyword term='Start;Go'/></p></body></html>")) };
			var main = new LingoMdiEditor();
			// If a GenerateDialog never finishes, this timer closes every open one after 60
			// seconds, so CreateProject returns instead of blocking the run.
			var guard = new Timer { Interval = 60000 };
			guard.Tick += (s, e) => { foreach (Form f in System.Windows.Forms.Application.OpenForms.OfType<GenerateDialog>().ToList()) f.Close(); };
			guard.Start();
			// A translation memory in the temp folder, filled before the project exists. "First
			// line." and "Two." get German translations, which the generated targets should take
			// as exact matches.
			var tm = (LingoTranslationMemoryController)TranslationMemoryController.Create(new Url(Path.Combine(mDir, "tm.lidb")));
			var upload = new BatchUploadController("en", "de", tm, OverwriteMode.Default);
			upload.TranslationsToUpload = new[] { new TranslationSuggestion(TokenizedString.Create("First line."), TokenizedString.Create("Erste Zeile."), 0),
				new TranslationSuggestion(TokenizedString.Create("Two."), TokenizedString.Create("Zwei."), 1) };
			upload.Upload();
			using (guard)
			using (Host(main)) {
				// The project goes into a "<name>.lingo" folder under the given folder, holding
				// the .liproj file and the Source and Target subfolders.
				Assert.True(main.CreateProject("en", "de", files, mDir, "P", null, tm));
				var project = (LingoProject)main.GetCurrentProject();
				string dir = Path.Combine(mDir, "P.lingo");
				Assert.Equal(Path.Combine(dir, "P.liproj"), project.SourceUrl.ToString());
				Assert.Equal("en", project.SourceLanguage);
				Assert.Equal("de", project.Language);

				// Reloads the project from disk, so the checks cover what was saved and not just
				// the object in memory. Files are keyed by source name.
				var byName = LingoProject.Create(project.SourceUrl).Files.ToDictionary(f => f.Source.Name);
				Assert.Equal(Path.Combine(dir, "Source", "notes.txt"), byName["notes.txt"].Source.ToString());
				Assert.Equal(Path.Combine(dir, "Target", "notes.txt"), byName["notes.txt"].Target.ToString());
				Assert.Equal(Path.Combine(dir, "Target", "topic.htm"), byName["topic.htm"].Target.ToString());
				// The text file's two paragraphs give two segments. The topic gives four: the
				// heading, the two sentences of the first paragraph, and the second paragraph as
				// one segment with its bold and keyword inside.
				Assert.Equal(2, byName["notes.txt"].SegmentCount);
				Assert.Equal(4, byName["topic.htm"].SegmentCount);
				Assert.Equal(new[] { "b", "a:keyword" }, byName["topic.htm"].Tags);
				// The topic's sentences are in segments; the memory translated one of them.
				XmlDocument topic = new XmlDocument();
				topic.Load(byName["topic.htm"].Target.ToFileSystemPath());
				// The third segment, "Two.", was replaced by its memory translation. InnerText
				// decodes entities, so "&amp;" reads as "&".
				Assert.Equal(new[] { "Title", "One.", "Zwei.", "Bad & good bold." }, ProjectSegmenterController.SegmentNodes(topic).Select(n => n.InnerText));
				Assert.Equal(SegmentStatus.Exact, LingoFile.GetStatusForSegment(ProjectSegmenterController.SegmentNodes(topic).ElementAt(2)));
				Assert.Equal(files.Select(u => u.ToString()), project.BasisFiles.Select(u => u.ToString()));

				XmlDocument xlf = new XmlDocument();
				// A text source gets an XLIFF in Target, named by appending ".xlf" to the file
				// name.
				xlf.Load(Path.Combine(dir, "Target", "notes.txt.xlf"));
				var ns = new XmlNamespaceManager(xlf.NameTable);
				ns.AddNamespace("x", XliffGeneratorController.XliffNamespace);
				Assert.Equal(new[] { "First line.", "Second line." }, xlf.SelectNodes("//x:trans-unit/x:source", ns).Cast<XmlNode>().Select(n => n.InnerText));
				// The memory's exact match was applied.
				Assert.Equal(new[] { "Erste Zeile.", "Second line." }, xlf.SelectNodes("//x:trans-unit/x:target", ns).Cast<XmlNode>().Select(n => n.InnerText));
				// The matched unit is marked translated. The unmatched unit keeps its source text
				// as the target and is marked needs-translation.
				Assert.Equal(new[] { "translated", "needs-translation" }, xlf.SelectNodes("//x:trans-unit/x:target/@state", ns).Cast<XmlNode>().Select(n => n.Value));
				Assert.Equal("de", xlf.SelectSingleNode("//x:file/@target-language", ns).Value);

				var list = ((LingoFileBrowserPaneView)main.FindPaneView(LingoMdiEditor.FileListPaneName)).FileBrowser.ListView;
				// Besides the two files, the list shows the project's index file, named after the
				// project.
				Assert.Equal(new[] { "notes.txt", "topic.htm", "P.liindex" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
				Assert.Equal(new[] { "Start", "Go" }, project.IndexMap.Entries.Select(e => e.SourceTokenizedString.DisplayString));
				Assert.Null(project.ConceptMap);
			}
			tm.Close();
		}

		/// <summary>An XML file's paragraph is one unit, as the topic segmenter keeps it; its inline elements are g and x tags.</summary>
		[Fact]
		public void AnXmlParagraphWithInlineMarkupIsOneUnitWithItsTags() {
			// The title, the paragraph and the note become three units. The paragraph's paired <b>
			// becomes a g tag and the empty <br/> an x tag, numbered from 1 in document order.
			Write("help.xml", "<doc><title>Start</title><p>Press the <b>Start</b> button<br/> to begin.</p><note>A &amp; B</note></doc>");
			// The generator is given the whole "in" folder and writes each XLIFF next to its
			// source.
			new XliffGeneratorController(new Url(Path.Combine(mDir, "in")), "en", "de").Generate();
			XmlDocument xlf = new XmlDocument();
			xlf.Load(Path.Combine(mDir, "in", "help.xml.xlf"));
			var ns = new XmlNamespaceManager(xlf.NameTable);
			ns.AddNamespace("x", XliffGeneratorController.XliffNamespace);
			// InnerXml repeats the default xmlns on each child element, so removing it leaves only
			// the g and x markup to compare. Unlike InnerText, InnerXml keeps "&amp;" escaped.
			Assert.Equal(new[] { "Start", "Press the <g id=\"1\">Start</g> button<x id=\"2\" /> to begin.", "A &amp; B" },
				xlf.SelectNodes("//x:trans-unit/x:source", ns).Cast<XmlNode>().Select(n => n.InnerXml.Replace(" xmlns=\"" + XliffGeneratorController.XliffNamespace + "\"", "")));
		}

		/// <summary>
		/// With no sources, the generate dialog fails, sets no project, logs an error and creates
		/// no project folder. With malformed HTML among the sources it still succeeds: the error is
		/// logged with the file path followed by "(line," and the user is told. The broken file
		/// keeps its place after the good one.
		/// </summary>
		[Fact]
		public void AnEmptySourceListIsRefusedAndBadXmlIsLoggedWithItsPlace() {
			using (var empty = new Generate(new UrlList(), "E", mDir)) {
				empty.RunToEnd();
				Assert.True(empty.Failed);
				Assert.Null(empty.Project);
				Assert.Contains(empty.Errors, e => e.Contains("No source files"));
				Assert.False(Directory.Exists(Path.Combine(mDir, "E.lingo")));
			}

			string said = null;
			UserAgent.Responder = (m, b) => { said = m; return DialogResult.OK; };
			string broken = Write("broken.htm", "<html><p>open</html>");
			try {
				using (var bad = new Generate(new UrlList { new Url(Write("notes.txt", "Hello.")), new Url(broken) }, "B", mDir)) {
					bad.RunToEnd();
					Assert.False(bad.Failed);
					Assert.NotNull(bad.Project);
					Assert.Contains(bad.Errors, e => e.StartsWith("Project Copier: " + broken + "(1,"));
					Assert.Contains("malformed XML", said);
					Assert.Equal(new[] { "notes.txt", "broken.htm" }, bad.Project.Files.Select(f => f.Source.Name));
				}
			} finally {
				UserAgent.Responder = null;
			}
		}

		/// <summary>A project on disk: two files copied to Source, their targets in Target.</summary>
		IUrl MakeProject() {
			// A project written by hand with paths relative to the .liproj. The text file's target
			// is its XLIFF and the topic's target is the HTML itself. The one file in Logs gives
			// the project editor one log row.
			string dir = Path.Combine(mDir, "P.lingo");
			foreach (string sub in new[] { "Source", "Target", "Logs" })
				Directory.CreateDirectory(Path.Combine(dir, sub));
			File.WriteAllText(Path.Combine(dir, "Source", "notes.txt"), "Hello.");
			File.WriteAllText(Path.Combine(dir, "Target", "notes.txt.xlf"), "<xliff/>");
			File.WriteAllText(Path.Combine(dir, "Source", "topic.htm"), "<html/>");
			File.WriteAllText(Path.Combine(dir, "Target", "topic.htm"), "<html/>");
			File.WriteAllText(Path.Combine(dir, "Logs", "Generate.lilog"), "log");
			File.WriteAllText(Path.Combine(dir, "P.liproj"), "<LingoProject xml:lang='de' SourceLanguage='en'>" +
				"<ProjectFile Source='Source/notes.txt' Target='Target/notes.txt.xlf' segmentCount='1'/>" +
				"<ProjectFile Source='Source/topic.htm' Target='Target/topic.htm' segmentCount='1'/></LingoProject>");
			return new Url(Path.Combine(dir, "P.liproj"));
		}

		/// <summary>
		/// Hosts the editor in a shown form so that its handles and layout exist. The caller
		/// disposes the form, and the editor is disposed with it as a child control.
		/// </summary>
		static Form Host(Editor editor) {
			var form = new Form();
			editor.Dock = DockStyle.Fill;
			form.Controls.Add(editor);
			form.Show();
			return form;
		}

		[Fact]
		public void OpeningAProjectListsItsFiles() {
			var main = new LingoMdiEditor();
			using (Host(main)) {
				IUrl url = MakeProject();
				main.OpenEditorForUrl(url);
				var project = (LingoProject)main.GetCurrentProject();
				Assert.Equal(url.ToString(), project.SourceUrl.ToString());
				Assert.IsType<LingoProjectEditor>(main.ContainedEditors.Single());
				var list = ((LingoFileBrowserPaneView)main.FindPaneView(LingoMdiEditor.FileListPaneName)).FileBrowser.ListView;
				Assert.Equal(new[] { "notes.txt", "topic.htm" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));

				// A file property set in the File List goes into the project file.
				var node = (LingoFileBrowserNode)list.Items[0].Tag;
				// With '/' as the delimiter, the path names the file's segmentCount property. The
				// check reloads the project from disk, which proves the value was written to the
				// file.
				node.SetProperty(new PropertyPath('/', "prop/segmentCount"), 7);
				Assert.Equal(7, LingoProject.Create(url).Files.First().SegmentCount);
			}
		}

		[Fact]
		public void ProjectPropertiesShowTheLanguagesAndTheirEditorOffersToCloseTheProject() {
			var main = new LingoMdiEditor();
			using (Host(main)) {
				main.OpenEditorForUrl(MakeProject());
				var editor = (LingoProjectEditor)main.ContainedEditors.Single();
				Assert.Equal(XmlLanguageManager.Shared.GetFullName("en"), Find<TextBox>(editor, "mSourceLanguage").Text);
				Assert.Equal(XmlLanguageManager.Shared.GetFullName("de"), Find<TextBox>(editor, "mTargetLanguage").Text);
				Assert.Equal("P", Find<TextBox>(editor, "sync_prop_name").Text);
				Assert.Equal(1, Find<DataGridView>(editor, "mLogs").RowCount);

				// The responder returns whatever answer holds when it is asked, so each step below
				// sets the answer before the close it affects.
				var answer = DialogResult.Cancel;
				UserAgent.Responder = (m, b) => answer;
				try {
					Assert.False(main.CloseEditor(editor));
					answer = DialogResult.No;
					// The last tab closes while its Name box has the focus; the window stays.
					Assert.True(Find<TextBox>(editor, "sync_prop_name").Focus());
					// Answering No closes the editor but not the project: the main form stays
					// visible and the project is still current.
					Assert.True(main.CloseEditor(editor));
					Assert.True(main.FindForm().Visible);
					Assert.NotNull(main.GetCurrentProject());
					Assert.True(CommandRouter.TryInvoke(main, main, new ProjectPropertiesCommand()));
					answer = DialogResult.Yes;
					// Answering Yes ends the project itself. CloseEditor returns false, yet the
					// project, all editors and the file list pane are gone.
					Assert.False(main.CloseEditor(main.ContainedEditors.Single()));
					Assert.Null(main.GetCurrentProject());
					Assert.Empty(main.ContainedEditors);
					Assert.Null(main.FindPaneView(LingoMdiEditor.FileListPaneName));
				} finally {
					UserAgent.Responder = null;
				}
			}
		}

		[Fact]
		public void OpeningAProjectFileThatIsNotThereIsReported() {
			string said = null;
			UserAgent.Responder = (m, b) => { said = m; return DialogResult.OK; };
			var main = new LingoMdiEditor();
			try {
				using (Host(main)) {
					main.OpenEditorForUrl(new Url(Path.Combine(mDir, "none.liproj")));
					Assert.Contains("none.liproj", said);
					Assert.Null(main.GetCurrentProject());
					Assert.Empty(main.ContainedEditors);
				}
			} finally {
				UserAgent.Responder = null;
			}
		}

		/// <summary>Getting Started's "Start a new project" hands its name and folder to File > New Project's wizard.</summary>
		[Fact]
		public void GettingStartedsNewProjectChoiceOpensTheWizardWithItsNameAndFolder() {
			// Getting Started's answers as FileNewCommand receives them: the create action, a name
			// and a folder.
			var bag = new PropertyBag(DialogPropertyPath.Delimiter);
			bag["attribute_Action"] = TELTATRO.ControlsKit.GettingStartedDialogPage.ActionCreate;
			bag["attribute_Name"] = "Sample";
			bag["attribute_Folder"] = mDir;
			string name = null, folder = null;
			// The wizard runs modally, so TryInvoke blocks inside it. This timer ticks from that
			// modal loop, reads the name and folder the wizard was given, and cancels it.
			var look = new Timer { Interval = 100 };
			look.Tick += (s, e) => {
				var wizard = System.Windows.Forms.Application.OpenForms.OfType<NewProjectWizardDialog>().FirstOrDefault();
				if (wizard == null)
					return;
				look.Stop();
				name = wizard.Name;
				folder = wizard.Folder;
				wizard.CloseDialog(DialogResult.Cancel);
			};
			var main = new LingoMdiEditor();
			look.Start();
			using (look)
			using (Host(main))
				Assert.False(CommandRouter.TryInvoke(main, main, new FileNewCommand(), bag));
			Assert.Equal("Sample", name);
			Assert.Equal(mDir, folder);
			Assert.Null(main.GetCurrentProject());
		}

		/// <summary>
		/// With SampleProject.lingo already in the folder, the suggested sample name is
		/// "SampleProject 2". Clearing the show box stores false under the show-once key, and Go
		/// remembers the name. The test restores both settings at the end so later runs start the
		/// same way.
		/// </summary>
		[Fact]
		public void GettingStartedOffersAUniqueSampleProjectAndRemembersItsLaunchBox() {
			string folder = Path.Combine(mDir, "Samples");
			Directory.CreateDirectory(Path.Combine(folder, "SampleProject.lingo"));
			var wizard = new GettingStartedWizardDialog(new UrlList());
			wizard.Registry.Set("Folder", folder);
			wizard.Registry.Set("Name", null);
			wizard.Registry.Set("Action", null);
			wizard.Show();
			Assert.Equal("SampleProject 2", Find<TextBox>(wizard, "attribute_Name").Text);
			Assert.Equal(folder, Find<TextBox>(wizard, "attribute_Folder").Text);
			Assert.Equal("Create", wizard.PropertyBag.GetString("attribute_Action"));
			wizard.ShowCheckBox.Checked = false;
			Find<Button>(wizard, "Go").PerformClick();
			Assert.Equal(DialogResult.OK, wizard.DialogResult);
			Assert.False(TELTATRO.CoreKit.Registry.SharedTorbeTra.GetBool(wizard.ShowOnceRegistryKey, true));
			Assert.Equal("SampleProject 2", wizard.Registry.GetString("Name", null));
			TELTATRO.CoreKit.Registry.SharedTorbeTra.SetAttribute(wizard.ShowOnceRegistryKey, "True");
			foreach (string key in new[] { "Folder", "Name", "Action" })
				wizard.Registry.Set(key, null);
		}
	}
}
