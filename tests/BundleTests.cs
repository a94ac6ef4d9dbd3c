/*
 * Tests of the project workflows: bundles and their merge, updates from newer originals,
 * statistics, review copies, keyword updates and exports. Each test works in its own temp folder.
 * The constructor turns on trial mode, which makes export scramble translations, and sets a
 * responder that records every message in mSaid. That responder answers No to yes/no questions and
 * OK to the rest. Projects come either from MakeProject (text files, their targets and XLIFFs, and
 * a hand-written .liproj) or from Generate (GenerateDialog over originals written to the orig
 * folder). Tests then translate either XLIFF units (Translate) or segment nodes of target topics
 * with a status, run the workflow, and reload the project from disk to check it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoControlsKit;
using TELTATRO.LingoEditorKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoMdiEditorKit;
using TELTATRO.LingoProjectKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.XliffKit;
using Xunit;

namespace Tests {
	[Collection("UI")]
	public class BundleTests : IDisposable {
		readonly string mDir = Path.Combine(Path.GetTempPath(), "bundletest" + Guid.NewGuid().ToString("N"));
		readonly List<string> mSaid = new List<string>();

		public BundleTests() {
			Directory.CreateDirectory(mDir);
			// Trial mode is on for every test; the export test turns it off only inside a try and
			// restores it.
			GlobalVariables.InTrial = true;
			UserAgent.Responder = (m, b) => { mSaid.Add(m); return b == MessageBoxButtons.YesNo ? DialogResult.No : DialogResult.OK; };
		}

		public void Dispose() {
			// The responder is cleared first, so nothing after this answers questions with a
			// test's lambda.
			UserAgent.Responder = null;
			// The export dialog keeps its folder in the settings; the test's folder is not kept.
			new Registry(Registry.Shared, "ExportProjectDialog").Set("mTarget", null);
			Directory.Delete(mDir, true);
		}

		/// <summary>A project of two text files (the second at path b below Source), their targets and XLIFFs made by the project's controllers.</summary>
		IUrl MakeProject(string b = "b.txt") {
			// The layout is P.lingo with Source and Target folders. a.txt has 2 segments of 2
			// words each; b has 3 segments of 3, 3 and 4 words. That makes 5 segments and 14
			// words, and the repeated "Open the file." is 1 duplicate of 3 words.
			string dir = Path.Combine(mDir, "P.lingo");
			// b may contain folders ("sub/b.txt"), so its parent folder is created first.
			Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, "Source", b)));
			File.WriteAllText(Path.Combine(dir, "Source", "a.txt"), "Hello world.\n\nGood bye.\n");
			File.WriteAllText(Path.Combine(dir, "Source", b), "Open the file.\nOpen the file.\nClose it now please.\n");
			IUrl baseUrl = new Url(dir);
			var files = new UrlList { baseUrl.AddFolder("Source").AddFile("a.txt"), baseUrl.AddFolder("Source").AddFile(b) };
			// The sources are copied as targets, language "de"; the XLIFFs are then generated from
			// those targets.
			new CopyProjectController(baseUrl.AddFolder("Source"), files, baseUrl.AddFolder("Target"), "de").Copy();
			new XliffGeneratorController(baseUrl.AddFolder("Target"), "en", "de", null).Generate();
			// The segment counts written here match the texts above: 2 for a.txt and 3 for b.
			File.WriteAllText(Path.Combine(dir, "P.liproj"), "<LingoProject xml:lang='de' SourceLanguage='en'>" +
				"<ProjectFile Source='Source/a.txt' Target='Target/a.txt' segmentCount='2'/>" +
				"<ProjectFile Source='Source/" + b + "' Target='Target/" + b + "' segmentCount='3'/></LingoProject>");
			return baseUrl.AddFile("P.liproj");
		}

		static IUrl Target(LingoProject p, string name) {
			return p.TargetFolder.AddFile(name);
		}

		/// <summary>Translates a unit of an XLIFF as a translator's tool would.</summary>
		static void Translate(string xliffPath, string id, string text) {
			// The x prefix is needed because XPath does not apply a default namespace. The unit is
			// found by its id attribute. "translated" is the value TargetStates reads as
			// TargetState.Translated.
			XmlDocument doc = new XmlDocument();
			doc.Load(xliffPath);
			var ns = new XmlNamespaceManager(doc.NameTable);
			ns.AddNamespace("x", XliffFile.Namespace);
			var target = (XmlElement)doc.SelectSingleNode("//x:trans-unit[@id='" + id + "']/x:target", ns);
			target.InnerText = text;
			target.SetAttribute("state", "translated");
			doc.Save(xliffPath);
		}

		/// <summary>
		/// Keyed by each row's Tag, such as "total" or "duplicates"; the value is {segments,
		/// words}.
		/// </summary>
		static Dictionary<string, int[]> Rows(DataGridView grid) {
			return grid.Rows.Cast<DataGridViewRow>().ToDictionary(r => r.Tag.ToString(),
				r => new[] { Convert.ToInt32(r.Cells["Segments"].Value), Convert.ToInt32(r.Cells["Words"].Value) });
		}

		[Fact]
		public void ABundleShowsItsStatisticsAndMergingItBackCarriesATranslation() {
			{
				LingoProject project = LingoProject.Create(MakeProject());
				// As the main window does it: the statistics of the files, shown, then the bundle.
				new GatherStatisticsController(project, null).Process();
				Dictionary<string, int[]> shown;
				using (var dialog = new NewBundleStatisticsDialog(project)) {
					dialog.Show();
					shown = Rows(dialog.Controls.OfType<BundleStatisticsDataGridView>().Single());
				}
				// 5 segments and 14 words in all, as traced in MakeProject.
				Assert.Equal(new[] { 5, 14 }, shown["total"]);
				// The second "Open the file." is the one duplicate: 1 segment of 3 words.
				Assert.Equal(new[] { 1, 3 }, shown["duplicates"]);
				var creator = new NewBundleController(project, null);
				creator.Process();

				// Exactly one zip is written to the exporting folder, and it is the one the
				// controller reports.
				string bundle = Directory.GetFiles(project.ExportingFolder.ToFileSystemPath(), "*.zip").Single();
				Assert.Equal(creator.Bundle.ToString(), bundle);
				string work = Path.Combine(mDir, "translator");
				ZipFile.ExtractToDirectory(bundle, work);
				// The bundle's Target folder holds one .xlf per target file.
				Assert.Equal(new[] { "a.txt.xlf", "b.txt.xlf" }, Directory.GetFiles(Path.Combine(work, "Target")).Select(Path.GetFileName).OrderBy(n => n));
				Translate(Path.Combine(work, "Target", "a.txt.xlf"), "1", "Hallo Welt.");
				// A unit whose source the translator changed is not merged.
				Translate(Path.Combine(work, "Target", "a.txt.xlf"), "2", "Tschuess.");
				// Unit 2 is translated, but its source text is then edited, so the merge must skip
				// it. Only unit 1 merges.
				File.WriteAllText(Path.Combine(work, "Target", "a.txt.xlf"), File.ReadAllText(Path.Combine(work, "Target", "a.txt.xlf")).Replace("Good bye.</source>", "Bye.</source>"));
				// An entry outside the translation is not merged.
				string completed = Path.Combine(mDir, "completed.zip");
				// A changed Source/a.txt added to the returned zip must not overwrite the
				// project's source (checked at the end).
				Directory.CreateDirectory(Path.Combine(work, "Source"));
				File.WriteAllText(Path.Combine(work, "Source", "a.txt"), "changed");
				ZipFile.CreateFromDirectory(work, completed);

				using (var merge = new BundleMergerProgressDialog(project, null, new Url(completed))) {
					Assert.Equal(DialogResult.OK, merge.ShowDialog());
					Assert.Equal(1, merge.Merger.MergedSegments);
				}
				var segments = project.GetSegments(Target(project, "a.txt"));
				// The merged unit is translated; the unit with the edited source stays
				// untranslated.
				Assert.Equal("Hallo Welt.", segments[0].Target);
				Assert.True(segments[0].IsTranslated);
				Assert.False(segments[1].IsTranslated);
				Assert.Equal("Hello world.\n\nGood bye.\n", File.ReadAllText(Path.Combine(project.SourceFolder.ToFileSystemPath(), "a.txt")));
			}
		}

		[Fact]
		public void MergingACompletedBundleCarriesTheTranslationOfAMapEntry() {
			// One keyword term with two entries separated by ";", which become two index map
			// entries.
			IUrl url = Generate("Herbs", "basil.htm", "<html><body><keyword term=\"Sweet basil;Thai basil\"/><p>Basil.</p></body></html>");
			var creator = new NewBundleController(LingoProject.Create(url), null);
			creator.Process();
			string work = Path.Combine(mDir, "translator");
			ZipFile.ExtractToDirectory(creator.Bundle.ToFileSystemPath(), work);
			string map = Path.Combine(work, "Data", "Herbs.liindex");
			// Fills the NewValue of the "Sweet basil" entry in the bundled index map; $1 keeps the
			// Key element and the whitespace after it.
			File.WriteAllText(map, System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(map), "(Sweet basil</Key>\\s*)<NewValue />", "$1<NewValue>Suiito bajiru</NewValue>"));
			string completed = Path.Combine(mDir, "completed.zip");
			ZipFile.CreateFromDirectory(work, completed);

			LingoProject project = LingoProject.Create(url);
			using (var merge = new BundleMergerProgressDialog(project, null, new Url(completed))) {
				Assert.Equal(DialogResult.OK, merge.ShowDialog());
				Assert.Contains(project.IndexMapUrl.Name, merge.Merger.MergedFiles.Select(u => u.Name));
			}
			var entries = LingoProject.Create(url).IndexMap.Entries;
			// The translated first entry is merged; the second stays empty.
			Assert.Equal(new[] { "Suiito bajiru", "" }, entries.Select(e => e.TargetTokenizedString.DisplayString));
		}

		/// <summary>Shows a progress dialog until its task ends; it closes itself unless it logged errors.</summary>
		static void RunToEnd(GenerateDialog dialog) {
			// Pumps the message loop in 10 ms steps, for at most 60 seconds. It stops when the
			// dialog has disposed itself or its cancel button reads "Close". A dialog still open
			// after that, including after a timeout, is closed here; the callers' checks then show
			// what happened.
			dialog.Show();
			var watch = System.Diagnostics.Stopwatch.StartNew();
			while (!dialog.IsDisposed && ((Control)dialog.CancelButton).Text != "Close" && watch.Elapsed.TotalSeconds < 60) {
				System.Windows.Forms.Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
			if (!dialog.IsDisposed)
				dialog.Close();
		}

		[Fact]
		public void UpdatingFromANewerOriginalKeepsTheTranslationsOfUnchangedSegments() {
			// A project with a subfolder: an update takes in the whole folder of the newer original.
			IUrl url = MakeProject("sub/b.txt");
			LingoProject project = LingoProject.Create(url);
			string xliff = XliffFile.XliffUrlFor(Target(project, "a.txt")).ToFileSystemPath();
			Translate(xliff, "1", "Hallo Welt.");
			Translate(xliff, "2", "Auf Wiedersehen.");
			string newer = Path.Combine(mDir, "newer");
			Directory.CreateDirectory(Path.Combine(newer, "sub"));
			// Only the second sentence changes, "Good bye." to "Good night.".
			File.WriteAllText(Path.Combine(newer, "a.txt"), "Hello world.\n\nGood night.\n");
			File.Copy(Path.Combine(project.SourceFolder.ToFileSystemPath(), "sub", "b.txt"), Path.Combine(newer, "sub", "b.txt"));
			// A new file that repeats the memory's sentence gets its translation as well.
			File.WriteAllText(Path.Combine(newer, "c.txt"), "Good night.\n");
			var tm = TranslationMemoryController.Create(new Url(Path.Combine(mDir, "tm.lidb")));
			// The memory's pair fills both the changed sentence of a.txt and the new c.txt.
			tm.Upload("en", new TranslationSuggestion(TokenizedString.Create("Good night."), TokenizedString.Create("Gute Nacht."), 100), "de", OverwriteMode.Default);
			try {
				var dialog = new ProjectDiffProgressDialog(project, new Url(Path.Combine(newer, "a.txt")), tm);
				RunToEnd(dialog);
				Assert.False(dialog.Failed);
				// One changed file (a.txt) and one new file (c.txt); sub/b.txt is identical and
				// counts in neither.
				Assert.Equal(1, dialog.DiffFiles);
				Assert.Equal(1, dialog.NewFiles);
			} finally {
				((LingoTranslationMemoryController)tm).Close();
			}
			// The dialog wrote the project on disk, so it is read again.
			project = LingoProject.Create(url);
			Assert.Equal("Hello world.\n\nGood night.\n", File.ReadAllText(Path.Combine(project.SourceFolder.ToFileSystemPath(), "a.txt")));
			var segments = project.GetSegments(Target(project, "a.txt"));
			Assert.Equal(new[] { "Hello world.", "Good night." }, segments.Select(x => x.Source));
			// "Hallo Welt." is kept for the unchanged sentence; "Gute Nacht." comes from the
			// memory.
			Assert.Equal(new[] { "Hallo Welt.", "Gute Nacht." }, segments.Select(x => x.Target));
			// The changed unit carries the DiffStatus attribute with the value New.
			Assert.Contains("DiffStatus=\"New\"", File.ReadAllText(xliff));
			// The newer original becomes the project's basis file.
			Assert.Equal(Path.Combine(newer, "a.txt"), project.BasisFiles.Single().ToString());
			Assert.Equal(3, project.Files.Count());
			Assert.Equal("Gute Nacht.", project.GetSegments(Target(project, "c.txt")).Single().Target);

			// The same original again: nothing has changed.
			var again = new ProjectDiffProgressDialog(project, new Url(Path.Combine(newer, "a.txt")), null);
			RunToEnd(again);
			Assert.True(again.UserAborted);
			Assert.Contains("Unable to find any files that have changed.", mSaid);
		}

		[Fact]
		public void UpdatingATopicProjectKeepsTheTranslatedSegmentsAndMarksTheNewOne() {
			string orig = Path.Combine(mDir, "orig");
			Directory.CreateDirectory(orig);
			File.WriteAllText(Path.Combine(orig, "t.htm"), "<html><body><p>One. Two.</p><p>Three.</p></body></html>");
			// Arguments: source and target language, originals, the folder the project goes in,
			// and its name.
			var generate = new GenerateDialog("en", "de", new UrlList { new Url(Path.Combine(orig, "t.htm")) }, mDir, "TP");
			RunToEnd(generate);
			LingoProject project = LingoProject.Create(generate.NewProjectUrl);
			string target = Path.Combine(project.TargetFolder.ToFileSystemPath(), "t.htm");
			XmlDocument doc = new XmlDocument();
			doc.Load(target);
			// Every segment gets its source text in capitals and the Finalized status.
			foreach (XmlNode segment in ProjectSegmenterController.SegmentNodes(doc)) {
				segment.InnerXml = segment.InnerText.ToUpperInvariant();
				LingoFile.SetStatusForSegment(segment, SegmentStatus.Finalized);
			}
			doc.Save(target);
			string newer = Path.Combine(mDir, "newer");
			Directory.CreateDirectory(newer);
			// Only the second sentence changes.
			File.WriteAllText(Path.Combine(newer, "t.htm"), "<html><body><p>One. Two changed.</p><p>Three.</p></body></html>");

			var dialog = new ProjectDiffProgressDialog(project, new Url(Path.Combine(newer, "t.htm")), null);
			RunToEnd(dialog);
			Assert.False(dialog.Failed);
			Assert.Equal(1, dialog.DiffFiles);
			project = LingoProject.Create(generate.NewProjectUrl);
			var segments = project.GetSegments(project.TargetFolder.AddFile("t.htm"));
			// The unchanged rows keep their capitals; the changed one takes its new source text,
			// untranslated.
			Assert.Equal(new[] { "ONE.", "Two changed.", "THREE." }, segments.Select(x => x.Target));
			Assert.Equal(new[] { true, false, true }, segments.Select(x => x.IsTranslated));
			Assert.Contains("DiffStatus=\"New\">Two changed.", File.ReadAllText(target));
		}

		/// <summary>Writes the originals (pairs of name and text) into a folder and makes a project of them.</summary>
		IUrl Generate(string name, params string[] namesAndTexts) {
			// Arguments alternate name and text: entry i is a file name and entry i+1 its content.
			// Every original goes to mDir/orig, so a test can later rewrite one there and update
			// from it. The returned url is the new project file.
			var files = new UrlList();
			Directory.CreateDirectory(Path.Combine(mDir, "orig"));
			for (int i = 0; i < namesAndTexts.Length; i += 2) {
				File.WriteAllText(Path.Combine(mDir, "orig", namesAndTexts[i]), namesAndTexts[i + 1]);
				files.Add(new Url(Path.Combine(mDir, "orig", namesAndTexts[i])));
			}
			var generate = new GenerateDialog("en", "de", files, mDir, name);
			RunToEnd(generate);
			return generate.NewProjectUrl;
		}

		[Fact]
		public void UpdatingOneTopicOfATwoTopicProjectMarksItsChangedSegments() {
			IUrl url = Generate("Garden", "intro.htm", "<html><body><p>One. Two.</p></body></html>", "tools.htm", "<html><body><p>Rake.</p></body></html>", "notes.txt", "Note.\n");
			string intro = Path.Combine(mDir, "orig", "intro.htm");
			// One sentence changes and one is added, so the topic goes from 2 to 3 segments.
			File.WriteAllText(intro, "<html><body><p>One. Two changed. Three.</p></body></html>");

			var dialog = new ProjectDiffProgressDialog(LingoProject.Create(url), new Url(intro), null);
			RunToEnd(dialog);
			Assert.False(dialog.Failed);
			Assert.Equal(1, dialog.DiffFiles);
			LingoProject project = LingoProject.Create(url);
			string target = File.ReadAllText(Path.Combine(project.TargetFolder.ToFileSystemPath(), "intro.htm"));
			Assert.Contains("DiffStatus=\"New\">Two changed.", target);
			Assert.Contains("DiffStatus=\"New\">Three.", target);
			// The project file's segment count follows the updated topic.
			Assert.Equal(3, project.Files.Single(f => f.Source.Name == "intro.htm").SegmentCount);

			// The second topic's update changes it alone.
			string tools = Path.Combine(mDir, "orig", "tools.htm");
			// The second topic gains a sentence; the first topic's target must stay as the
			// previous update left it.
			File.WriteAllText(tools, "<html><body><p>Rake. Hoe.</p></body></html>");
			dialog = new ProjectDiffProgressDialog(project, new Url(tools), null);
			RunToEnd(dialog);
			Assert.Equal(1, dialog.DiffFiles);
			project = LingoProject.Create(url);
			// The files keep their order, and each source lines up with its target.
			Assert.Equal(new[] { "intro.htm", "tools.htm", "notes.txt" }, project.Files.Select(f => f.Source.Name));
			Assert.Equal(project.Files.Select(f => f.Source.Name), project.Files.Select(f => f.Target.Name));
			Assert.Equal(target, File.ReadAllText(Path.Combine(project.TargetFolder.ToFileSystemPath(), "intro.htm")));
			Assert.True(File.Exists(Path.Combine(project.SourceFolder.ToFileSystemPath(), "intro.htm")));
			Assert.Contains("DiffStatus=\"New\">Hoe.", File.ReadAllText(Path.Combine(project.TargetFolder.ToFileSystemPath(), "tools.htm")));
		}

		[Fact]
		public void UpdatingATopicBringsInAChangedTitleTextAndANewKeywordAndFinishesWhenAPictureIsGone() {
			Directory.CreateDirectory(Path.Combine(mDir, "orig"));
			// The picture's property file holds a text layer, which makes the picture a file with
			// text of its own.
			File.WriteAllText(Path.Combine(mDir, "orig", "shot.png.props"), "<ImageProperties><TextLayer X='4' Y='4'>Click here</TextLayer></ImageProperties>");
			IUrl url = Generate("Orchard", "intro.htm", "<html><body><keyword term=\"Pruning\"/><p>Prune.</p></body></html>",
				"tools.htm", "<html><body><p><img alt=\"Basil leaves\" title=\"Full baskets\"/> Pick the leaves.</p></body></html>", "shot.png", "png");
			LingoProject project = LingoProject.Create(url);
			string target = Path.Combine(project.TargetFolder.ToFileSystemPath(), "tools.htm");
			XmlDocument doc = new XmlDocument();
			doc.Load(target);
			// The alt and title attributes become rows of their own and are prefixed "JA ". The
			// sentence's text after the picture is replaced, and the sentence is finalized.
			foreach (XmlNode row in ProjectSegmenterController.SegmentNodes(doc))
				if (row is XmlAttribute)
					row.Value = "JA " + row.Value;
				else {
					row.LastChild.Value = " JA Pick the leaves.";
					LingoFile.SetStatusForSegment(row, SegmentStatus.Finalized);
				}
			doc.Save(target);
			// Only the title text changes and a keyword comes in, in a project without concepts.
			string tools = Path.Combine(mDir, "orig", "tools.htm");
			// The title text and a new keyword change; the alt text and the sentence stay as they
			// were.
			File.WriteAllText(tools, "<html><body><keyword term=\"Cellar\"/><p><img alt=\"Basil leaves\" title=\"Heavy baskets\"/> Pick the leaves.</p></body></html>");

			var dialog = new ProjectDiffProgressDialog(project, new Url(tools), null);
			RunToEnd(dialog);
			Assert.False(dialog.Failed);
			Assert.Equal(1, dialog.DiffFiles);
			// The translated alt text and sentence are kept, and the title takes its new source
			// text.
			Assert.Contains("<img alt=\"JA Basil leaves\" title=\"Heavy baskets\" /> JA Pick the leaves.", File.ReadAllText(target));
			project = LingoProject.Create(url);
			Assert.Null(project.ConceptMap);
			// The old keyword from intro.htm stays, and the new one is appended.
			Assert.Equal(new[] { "Pruning", "Cellar" }, project.IndexMap.Entries.Select(e => e.SourceTokenizedString.DisplayString));

			// The topic alone in a new folder: the picture and its property file are gone from it.
			string newer = Path.Combine(mDir, "newer");
			Directory.CreateDirectory(newer);
			File.WriteAllText(Path.Combine(newer, "tools.htm"), "<html><body><p>Pick the leaves. Wash them.</p></body></html>");
			dialog = new ProjectDiffProgressDialog(project, new Url(Path.Combine(newer, "tools.htm")), null);
			RunToEnd(dialog);
			Assert.False(dialog.Failed);
			project = LingoProject.Create(url);
			// Only the topic and the index map remain in the project.
			Assert.Equal(new[] { "tools.htm", "Orchard.liindex" }, project.Files.Select(f => f.Source.Name));
			Assert.Contains("DiffStatus=\"New\">Wash them.", File.ReadAllText(target));
		}

		[Fact]
		public void UpdatingSentencesWhoseAltOrTitleTextsComeOrGoKeepsTheTopicsRowsInStep() {
			IUrl url = Generate("Herbs", "herbs.htm", "<html><body><p><img src=\"m.png\" alt=\"A mint pot\"/> Water the mint.</p><p>Read the basil page for more.</p>"
				+ "<p><img src=\"s.png\" alt=\"Fresh green mint\" title=\"Mint\"/> Cut the stems.</p><p><a href=\"b.htm\" title=\"Basil\">Basil</a> grows fast.</p></body></html>");
			LingoProject project = LingoProject.Create(url);
			IUrl target = project.TargetFolder.AddFile("herbs.htm");
			// Every row is translated into capitals before the original changes.
			TranslateInCapitals(target);
			// A translation without its sentence's picture.
			File.WriteAllText(target.ToFileSystemPath(), System.Text.RegularExpressions.Regex.Replace(File.ReadAllText(target.ToFileSystemPath()), "\\s*<img src=\"m.png\"[^>]*>\\s*", ""));
			// In unchanged sentences: an alt text changes, a picture comes in, a title goes and a link's title changes.
			string herbs = Path.Combine(mDir, "orig", "herbs.htm");
			// All four sentences keep their text. The first picture's alt text changes, the second
			// sentence gains a picture, the third picture loses its title, and the link's title
			// changes.
			File.WriteAllText(herbs, "<html><body><p><img src=\"m.png\" alt=\"A small mint pot\"/> Water the mint.</p><p>Read the basil page<img src=\"b.png\" alt=\"Basil sprig\"/> for more.</p>"
				+ "<p><img src=\"s.png\" alt=\"Fresh green mint\"/> Cut the stems.</p><p><a href=\"b.htm\" title=\"Sweet basil\">Basil</a> grows fast.</p></body></html>");

			var dialog = new ProjectDiffProgressDialog(project, new Url(herbs), null);
			RunToEnd(dialog);
			Assert.Equal(1, dialog.DiffFiles);
			project = LingoProject.Create(url);
			IList<ProjectSegment> rows = project.GetSegments(target);
			// Each sentence comes first, followed by its alt and title texts. The translation of
			// the first sentence is kept, and its changed alt text comes in untranslated. The
			// second and third sentences revert to their source, untranslated, since their
			// pictures changed. The third sentence's alt text and the fourth sentence keep their
			// capitals, and the link's new title comes in untranslated.
			Assert.Equal(new[] { "WATER THE MINT.", "A small mint pot", "Read the basil page for more.", "Basil sprig", " Cut the stems.", "FRESH GREEN MINT", "BASIL GROWS FAST.", "Sweet basil" },
				rows.Select(r => r.Target));
			Assert.Equal(new[] { true, false, false, false, false, true, true, false }, rows.Select(r => r.IsTranslated));
			// The file's segment count equals the rows shown, so the update keeps them in step.
			Assert.Equal(rows.Count, project.Files.Single(f => f.Source.Name == "herbs.htm").SegmentCount);
		}

		/// <summary>Translates every row of a topic or page layout into its source in capitals, its sentences as finished.</summary>
		static void TranslateInCapitals(IUrl target) {
			// The alt and title attributes get capitals but no status. Each sentence gets its
			// descendant text nodes in capitals, so inline markup stays, and is marked Finalized.
			XmlDocument doc = new XmlDocument();
			doc.Load(target.ToFileSystemPath());
			foreach (XmlNode row in ProjectSegmenterController.SegmentNodes(doc))
				if (row is XmlAttribute)
					row.Value = row.Value.ToUpperInvariant();
				else {
					foreach (XmlNode text in row.SelectNodes(".//text()"))
						text.Value = text.Value.ToUpperInvariant();
					LingoFile.SetStatusForSegment(row, SegmentStatus.Finalized);
				}
			doc.Save(target.ToFileSystemPath());
		}

		[Fact]
		public void UpdatingAPageLayoutWhoseSentenceGainsAPictureAndWhoseAltTextChangesKeepsItsRowsInStep() {
			// The page layout holds XHTML in the XHTML namespace inside a Frame element.
			const string frame = "<CatapultPageLayout><Frame><html xmlns=\"http://www.w3.org/1999/xhtml\"><body>{0}</body></html></Frame></CatapultPageLayout>";
			IUrl url = Generate("Harbor", "dock.flpgl", string.Format(frame, "<p>Harbor office.</p><p><img src=\"c.png\" alt=\"Old crane\"/> Cranes.</p><p><img src=\"b.png\" alt=\"Red boat\"/> Boats.</p>"));
			LingoProject project = LingoProject.Create(url);
			IUrl target = project.TargetFolder.AddFile("dock.flpgl");
			TranslateInCapitals(target);
			string dock = Path.Combine(mDir, "orig", "dock.flpgl");
			// The first sentence gains a picture, and the second picture's alt text changes; the
			// third sentence is unchanged.
			File.WriteAllText(dock, string.Format(frame, "<p>Harbor <img src=\"sign.png\" alt=\"Office sign\"/>office.</p><p><img src=\"c.png\" alt=\"Rusty crane\"/> Cranes.</p><p><img src=\"b.png\" alt=\"Red boat\"/> Boats.</p>"));

			var dialog = new ProjectDiffProgressDialog(project, new Url(dock), null);
			RunToEnd(dialog);
			Assert.Equal(1, dialog.DiffFiles);
			project = LingoProject.Create(url);
			IList<ProjectSegment> rows = project.GetSegments(target);
			// The first sentence reverts to its source, untranslated, and the new alt text comes
			// in. The old rows keep their capitals, except the changed alt text, which takes its
			// new source.
			Assert.Equal(new[] { "Harbor office.", "Office sign", " CRANES.", "Rusty crane", " BOATS.", "RED BOAT" }, rows.Select(r => r.Target));
			Assert.Equal(new[] { false, false, true, false, true, true }, rows.Select(r => r.IsTranslated));
			Assert.Equal(rows.Count, project.Files.Single(f => f.Source.Name == "dock.flpgl").SegmentCount);
			// The new picture is written into the target page.
			Assert.Contains("src=\"sign.png\"", File.ReadAllText(target.ToFileSystemPath()));
		}

		[Fact]
		public void AnUpdateBringsInTheIndexAndConceptMapsAProjectLacks() {
			IUrl url = Generate("Herbs", "mint.htm", "<html><body><p>Mint.</p></body></html>", "basil.htm", "<html><body><p>Basil.</p></body></html>");
			string basil = Path.Combine(mDir, "orig", "basil.htm");
			// The original gains a keyword and a concept, which the project had no maps for.
			File.WriteAllText(basil, "<html><body><keyword term=\"Herbs\"/><concept term=\"Kitchen herbs\"/><p>Basil.</p></body></html>");

			var dialog = new ProjectDiffProgressDialog(LingoProject.Create(url), new Url(basil), null);
			RunToEnd(dialog);
			Assert.False(dialog.Failed);
			LingoProject project = LingoProject.Create(url);
			Assert.Equal("Herbs", project.IndexMap.Entries.Single().SourceTokenizedString.DisplayString);
			Assert.Equal("Kitchen herbs", project.ConceptMap.Entries.Single().SourceTokenizedString.DisplayString);
			// The new maps are listed after the topics.
			Assert.Equal(new[] { "mint.htm", "basil.htm", "Herbs.liindex", "Herbs.liconcept" }, project.Files.Select(f => f.Source.Name));
		}

		[Fact]
		public void UpdatingAProjectsOnlyTopicKeepsTheTranslationsOfItsStandingKeywords() {
			IUrl url = Generate("Solo", "oolong.htm", "<html><body><keyword term=\"Oolong;Tea\"/><p>Oolong is a tea.</p></body></html>");
			LingoProject project = LingoProject.Create(url);
			// Only the first keyword is translated before the update.
			project.IndexMap.Entries.First().TargetTokenizedString = TokenizedString.Create("Uuroncha");
			project.IndexMap.Save();
			string oolong = Path.Combine(mDir, "orig", "oolong.htm");
			// One keyword is added and the sentence changes.
			File.WriteAllText(oolong, "<html><body><keyword term=\"Oolong;Tea;Black dragon\"/><p>Oolong is a dark tea.</p></body></html>");

			var dialog = new ProjectDiffProgressDialog(project, new Url(oolong), null);
			RunToEnd(dialog);
			Assert.Equal(1, dialog.DiffFiles);
			project.Reload();
			// The standing keywords keep their place and translation; the new one is appended,
			// untranslated.
			Assert.Equal(new[] { "Uuroncha", "", "" }, project.IndexMap.Entries.Select(e => e.TargetTokenizedString.DisplayString));
			Assert.Equal("Black dragon", project.IndexMap.Entries.Last().SourceTokenizedString.DisplayString);
		}

		[Fact]
		public void UpdatingAProjectWithASubfolderBringsInAChangedFileThereAndANewTopicWithItsKeywords() {
			Directory.CreateDirectory(Path.Combine(mDir, "orig", "sub"));
			// The name carries a subfolder, created at the start.
			IUrl url = Generate("Pair", "green.htm", "<html><body><keyword term=\"Green tea\"/><p>Green.</p></body></html>", "sub/black.htm", "<html><body><p>Black.</p></body></html>");
			File.WriteAllText(Path.Combine(mDir, "orig", "sub", "black.htm"), "<html><body><p>Black and strong.</p></body></html>");
			File.WriteAllText(Path.Combine(mDir, "orig", "sub", "herbal.htm"), "<html><body><keyword term=\"Herbal tea;Rooibos\"/><concept term=\"Infusions\"/><p>Herbal.</p></body></html>");
			// A new topic that is no XML is passed over, and comes in as it is.
			File.WriteAllText(Path.Combine(mDir, "orig", "sub", "blank.htm"), "");
			var tm = TranslationMemoryController.Create(new Url(Path.Combine(mDir, "tm.lidb")));

			// The update is started from the unchanged green.htm and takes in its whole folder.
			var dialog = new ProjectDiffProgressDialog(LingoProject.Create(url), new Url(Path.Combine(mDir, "orig", "green.htm")), tm);
			RunToEnd(dialog);
			((LingoTranslationMemoryController)tm).Close();
			Assert.False(dialog.Failed);
			// herbal.htm and blank.htm are the two new files.
			Assert.Equal(2, dialog.NewFiles);
			LingoProject project = LingoProject.Create(url);
			Assert.Contains("Black and strong.", File.ReadAllText(Path.Combine(project.SourceFolder.ToFileSystemPath(), "sub", "black.htm")));
			Assert.Contains("DiffStatus=\"New\">Black and strong.", File.ReadAllText(Path.Combine(project.TargetFolder.ToFileSystemPath(), "sub", "black.htm")));
			Assert.Contains("Herbal.", File.ReadAllText(Path.Combine(project.TargetFolder.ToFileSystemPath(), "sub", "herbal.htm")));
			// The new topic's keywords follow the existing entry.
			Assert.Equal(new[] { "Green tea", "Herbal tea", "Rooibos" }, project.IndexMap.Entries.Select(e => e.SourceTokenizedString.DisplayString));
			Assert.Equal("Infusions", project.ConceptMap.Entries.Single().SourceTokenizedString.DisplayString);
		}

		[Fact]
		public void AnUpdateFromAFileOfAnotherNameThatFindsNothingChangedLeavesTheProjectAsItWas() {
			IUrl url = Generate("Solo", "oolong.htm", "<html><body><p>Oolong is a tea.</p></body></html>");
			Directory.CreateDirectory(Path.Combine(mDir, "misc"));
			File.WriteAllText(Path.Combine(mDir, "misc", "oolong2.htm"), "<html><body><p>Oolong is a dark tea.</p></body></html>");

			// The newer file's name differs from every file of the project, so nothing is matched.
			var dialog = new ProjectDiffProgressDialog(LingoProject.Create(url), new Url(Path.Combine(mDir, "misc", "oolong2.htm")), null);
			RunToEnd(dialog);
			Assert.Contains("Unable to find any files that have changed.", mSaid);
			LingoProject project = LingoProject.Create(url);
			Assert.True(File.Exists(Path.Combine(project.SourceFolder.ToFileSystemPath(), "oolong.htm")));
			// The project keeps its file and its basis.
			Assert.Equal(Path.Combine(mDir, "orig", "oolong.htm"), project.BasisFiles.Single().ToString());
		}

		[Fact]
		public void AnUpdateFromAnArchiveCarriesTheTagsOfItsChangedTopic() {
			IUrl url = Generate("Zip", "oolong.htm", "<html><body><p>Oolong is a tea.</p></body></html>");
			string zip = Path.Combine(mDir, "orig", "oolong.zip");
			Directory.CreateDirectory(Path.Combine(mDir, "newer"));
			// The topic changes and gains a b element; the update reads it from the zip.
			File.WriteAllText(Path.Combine(mDir, "newer", "oolong.htm"), "<html><body><p>Oolong is a <b>dark</b> tea.</p></body></html>");
			ZipFile.CreateFromDirectory(Path.Combine(mDir, "newer"), zip);

			var dialog = new ProjectDiffProgressDialog(LingoProject.Create(url), new Url(zip), null);
			RunToEnd(dialog);
			Assert.False(dialog.Failed);
			LingoProject project = LingoProject.Create(url);
			// The tag of the changed topic is recorded as the file's conditions.
			Assert.Equal("b", project.TryGetConditionsForFile(project.SourceFolder.AddFile("oolong.htm")).ToString());
		}

		[Fact]
		public void UpdateTopicsWritesTheTranslatedKeywordsIntoTheTopics() {
			string dir = Path.Combine(mDir, "T.lingo");
			// The topic is already segmented, and the same text goes into both Source and Target.
			string topic = "<html><body><keyword term=\"Printing;Paper\"/><concept term=\"Output\"/><p><segment>Print.</segment></p></body></html>";
			foreach (string sub in new[] { "Source", "Target" }) {
				Directory.CreateDirectory(Path.Combine(dir, sub));
				File.WriteAllText(Path.Combine(dir, sub, "t.htm"), topic);
			}
			File.WriteAllText(Path.Combine(dir, "T.liproj"), "<LingoProject xml:lang='de' SourceLanguage='en'><ProjectFile Source='Source/t.htm' Target='Target/t.htm'/></LingoProject>");
			IUrl url = new Url(Path.Combine(dir, "T.liproj"));
			LingoProject project = LingoProject.Create(url);
			// Reading the source topic fills the index and concept maps with its terms.
			project.UpdateIndexCache(project.SourceFolder.AddFile("t.htm"));
			project.UpdateAlinkCache(project.SourceFolder.AddFile("t.htm"));
			// Only "Printing" is translated; "Paper" stays empty.
			project.IndexMap.Entries.First(e => e.SourceTokenizedString.DisplayString == "Printing").TargetTokenizedString = TokenizedString.Create("Drucken");
			project.IndexMap.Save();
			project.ConceptMap.Entries.Single().TargetTokenizedString = TokenizedString.Create("Ausgabe");
			project.ConceptMap.Save();

			var main = new LingoMdiEditor();
			var form = new Form();
			main.Dock = DockStyle.Fill;
			form.Controls.Add(main);
			form.Show();
			// The form, and the editor in it, are disposed after the command, before the files are
			// read.
			using (form) {
				main.OpenEditorForUrl(url);
				Assert.True(CommandRouter.TryInvoke(main, main, new ProjectUpdateTopicsCommand()));
			}
			string target = File.ReadAllText(Path.Combine(dir, "Target", "t.htm"));
			// The translated term replaces its source; the untranslated one stays as it was.
			Assert.Contains("<keyword term=\"Drucken;Paper\" />", target);
			Assert.Contains("<concept term=\"Ausgabe\" />", target);
			Assert.Equal(topic, File.ReadAllText(Path.Combine(dir, "Source", "t.htm")));
			Assert.Equal("The keywords and concepts of 1 topics were updated.", mSaid.Last());
		}

		[Fact]
		public void StatisticsCountTheSegmentsAndWordsOfAFileByItsBestMemoryMatch() {
			LingoProject project = LingoProject.Create(MakeProject());
			// Unit 3 of b.txt, "Close it now please." (4 words), is translated.
			Translate(XliffFile.XliffUrlFor(Target(project, "b.txt")).ToFileSystemPath(), "3", "Schliess es jetzt bitte.");
			var tm = TranslationMemoryController.Create(new Url(Path.Combine(mDir, "tm.lidb")));
			// An exact pair for "Hello world." (2 words) and a close one for "Open the file." (3
			// words). "Good bye." (2 words) has no match. That gives is_100 1/2, is_85_94 1/3 and
			// is_0_49 1/2. With the translated 1/4 and the duplicate 1/3, this sums to 5/14.
			tm.Upload("en", new TranslationSuggestion(TokenizedString.Create("Hello world."), TokenizedString.Create("Hallo Welt."), 100), "de", OverwriteMode.Default);
			tm.Upload("en", new TranslationSuggestion(TokenizedString.Create("Open the files."), TokenizedString.Create("Oeffne die Dateien."), 100), "de", OverwriteMode.Default);
			try {
				using (var progress = new GatherStatisticsProgressDialog(project, tm)) {
					progress.ExecContext = new ExecContext(progress);
					Assert.Equal(DialogResult.OK, progress.ShowDialog());
					Assert.Same(progress.Report, project.Report);
				}
				// The dialog's only message reports that the statistics are finished.
				Assert.Equal("Finished calculating statistics.", mSaid.Single());
				// The report as the main window saves it for the report viewer.
				IUrl html = new Url(Path.Combine(mDir, "report.html"));
				TELTATRO.XmlKit.XmlDocumentWrapper.SaveAsXhtml(project.Report, html);
				XmlDocument saved = new XmlDocument();
				saved.Load(html.ToFileSystemPath());
				// The report refers to each file by its path relative to the project, with "/".
				Assert.Equal("Target/a.txt", saved.DocumentElement.SelectSingleNode("//*[local-name()='div']/@*[local-name()='originalUrl']").Value);

				using (var dialog = new NewBundleStatisticsDialog(project)) {
					// The whole project, from the report's summary table.
					var grid = new BundleStatisticsDataGridView(dialog);
					var rows = Rows(grid);
					Assert.Equal(new[] { 5, 14 }, rows["total"]);
					Assert.Equal(new[] { 1, 2 }, rows["is_100"]);
					Assert.Equal(new[] { 1, 3 }, rows["duplicates"]);
					Assert.Equal(new[] { 1, 4 }, rows["is_translated"]);
					Assert.Equal(new[] { 1, 3 }, rows["is_85_94"]);
					Assert.Equal(new[] { 1, 2 }, rows["is_0_49"]);

					// One file, summed from its part of the report.
					dialog.FilesForStatistics = new[] { Target(project, "a.txt") };
					rows = Rows(new BundleStatisticsDataGridView(dialog));
					Assert.Equal(new[] { 2, 4 }, rows["total"]);
					Assert.Equal(new[] { 1, 2 }, rows["is_0_49"]);
				}
			} finally {
				((LingoTranslationMemoryController)tm).Close();
			}
		}

		[Fact]
		public void AReviewCopyIsWrittenAsPdf() {
			LingoProject project = LingoProject.Create(MakeProject());
			Translate(XliffFile.XliffUrlFor(Target(project, "a.txt")).ToFileSystemPath(), "1", "Hallo (Welt).");
			string folder = Path.Combine(mDir, "review");
			using (var wizard = new SaveFilesForReviewWizardDialog(project)) {
				// Only a.txt is checked; b.txt must produce no file.
				wizard.FilesPage.CheckOnly(new[] { Target(project, "a.txt") });
				wizard.Show();
				wizard.FilesPage.Controls.Find("mFolder", true)[0].Text = folder;
				wizard.FinishButton.PerformClick();
				// Finishing moves the wizard to its Generate page.
				Assert.Equal("Generate", wizard.CurrentPageName);
			}
			string pdf = File.ReadAllText(Path.Combine(folder, "a.txt.pdf"));
			Assert.StartsWith("%PDF-1.4", pdf);
			// Each source line is numbered and written as a PDF text string shown with Tj.
			Assert.Contains("(1. Hello world.) Tj", pdf);
			// Parentheses inside a PDF string literal are escaped with a backslash.
			Assert.Contains("Hallo \\(Welt\\).", pdf);
			Assert.Contains("[not translated] Good bye.", pdf);
			Assert.DoesNotContain("b.txt", string.Join(" ", Directory.GetFiles(folder)));
			// The number after "startxref" and its line break (10 characters) is the byte offset
			// of the xref table. The file is all ASCII here, so that offset is also the character
			// index in the text read.
			int xref = int.Parse(pdf.Substring(pdf.LastIndexOf("startxref") + 10).Split('\n')[0]);
			Assert.StartsWith("xref", pdf.Substring(xref));
		}

		[Fact]
		public void AMapsEntriesAreTheSegmentsOfItsReviewCopyAndItsStatistics() {
			LingoProject project = LingoProject.Create(Generate("Teas", "green.htm", "<html><body><keyword term=\"Sencha;Matcha\"/><p>Brew it.</p></body></html>"));
			IUrl map = project.IndexMapUrl;
			// Only the first entry is translated.
			project.IndexMap.Entries[0].TargetTokenizedString = TokenizedString.Create("Grüntee");
			project.IndexMap.Save();
			IList<ProjectSegment> segments = project.GetSegments(map);
			Assert.Equal(new[] { "Sencha", "Matcha" }, segments.Select(s => s.Source));
			Assert.Equal(new[] { "Grüntee", "" }, segments.Select(s => s.Target));
			Assert.Equal(new[] { true, false }, segments.Select(s => s.IsTranslated));
			var review = new ReviewCopyController(project, new[] { map }, new Url(Path.Combine(mDir, "review")));
			review.Process();
			// Code page 28591 (Latin-1) maps each byte to one character, so "ü" stored as one byte
			// reads as "ü".
			string pdf = File.ReadAllText(review.WrittenFiles.Single().ToFileSystemPath(), System.Text.Encoding.GetEncoding(28591));
			// The target line follows its source, indented by four spaces.
			Assert.Contains("(1. Sencha) Tj T*\n(    Grüntee) Tj", pdf);
			Assert.Contains("(2. Matcha) Tj T*\n(    [not translated] ) Tj", pdf);

			new GatherStatisticsController(project, null).Process();
			using (var dialog = new NewBundleStatisticsDialog(project) { FilesForStatistics = new[] { map } }) {
				var rows = Rows(new BundleStatisticsDataGridView(dialog));
				Assert.Equal(new[] { 2, 2 }, rows["total"]);
				// The translated entry counts as one segment and one word.
				Assert.Equal(new[] { 1, 1 }, rows["is_translated"]);
			}
		}

		[Fact]
		public void ExportWritesTheTargetsInTheOriginalsFormScrambledInTrial() {
			LingoProject project = LingoProject.Create(MakeProject());
			Translate(XliffFile.XliffUrlFor(Target(project, "a.txt")).ToFileSystemPath(), "1", "Hallo Welt.");
			using (var dialog = new ExportProjectDialog { Project = project }) {
				dialog.Show();
				// Controls are found by name and filled after Show, as a user would fill them.
				dialog.Controls.Find("mTarget", true)[0].Text = mDir;
				dialog.Controls.Find("mName", true)[0].Text = "Out";
				((Button)dialog.AcceptButton).PerformClick();
				Assert.Equal(DialogResult.OK, dialog.DialogResult);
			}
			// The first message warns about trial mode, and the second reports the export.
			Assert.Contains("trial mode", mSaid[0]);
			Assert.Contains("successfully exported", mSaid[1]);
			string[] lines = File.ReadAllLines(Path.Combine(mDir, "Out", "a.txt"));
			Assert.Equal(3, lines.Length);
			Assert.NotEqual("Hallo Welt.", lines[0]);
			// "Hallo Welt." is scrambled but keeps its shape: a capital and 4 letters, a space, a
			// capital and 3 letters, and the period.
			Assert.Matches("^[A-Z][a-z]{4} [A-Z][a-z]{3}\\.$", lines[0]);
			// The untranslated "Good bye." and the blank line are written as they are.
			Assert.Equal(new[] { "", "Good bye." }, lines.Skip(1));
			Assert.Equal("Open the file.", File.ReadAllLines(Path.Combine(mDir, "Out", "b.txt"))[0]);

			// Out of trial the translation is written as it is; the destination must be new.
			GlobalVariables.InTrial = false;
			try {
				using (var dialog = new ExportProjectDialog { Project = project }) {
					dialog.Show();
					dialog.Controls.Find("mTarget", true)[0].Text = mDir;
					dialog.Controls.Find("mName", true)[0].Text = "Out";
					// "Out" already exists from the first export, so the accept button is
					// disabled.
					Assert.False(dialog.AcceptButton is Button b && b.Enabled);
					dialog.Controls.Find("mName", true)[0].Text = "Out2";
					((Button)dialog.AcceptButton).PerformClick();
				}
			} finally {
				GlobalVariables.InTrial = true;
			}
			Assert.Equal("Hallo Welt.", File.ReadAllLines(Path.Combine(mDir, "Out2", "a.txt"))[0]);
		}

		/// <summary>Exports the project through the export dialog into the test's folder under the name.</summary>
		void Export(LingoProject project, string name) {
			// Each call exports into mDir under that name.
			using (var dialog = new ExportProjectDialog { Project = project }) {
				dialog.Show();
				dialog.Controls.Find("mTarget", true)[0].Text = mDir;
				dialog.Controls.Find("mName", true)[0].Text = name;
				((Button)dialog.AcceptButton).PerformClick();
				Assert.Equal(DialogResult.OK, dialog.DialogResult);
			}
		}

		[Fact]
		public void ExportInTrialScramblesEveryTranslatedTextWhateverItsStatus() {
			// A topic that is no XML (first in the project) is logged and passed over.
			LingoProject project = LingoProject.Create(Generate("G", "blank.htm", "", "intro.htm", "<html><body><h1>Garden</h1><p>Dig here. Plant there.</p><keyword term=\"Soil;Seed\"/></body></html>", "notes.txt", "Note.\n"));
			// A title filled from the memory, a translation typed but not accepted, an accepted one; a keyword written by Update Topics.
			string accepted = string.Concat(Enumerable.Repeat("Pflanze dort. ", 40)).Trim();
			string[] texts = { "Garten", "Grabe hier.", accepted };
			SegmentStatus[] states = { SegmentStatus.Fuzzy, SegmentStatus.Untranslated, SegmentStatus.Finalized };
			string topic = Path.Combine(project.TargetFolder.ToFileSystemPath(), "intro.htm");
			XmlDocument doc = new XmlDocument();
			doc.Load(topic);
			var segments = ProjectSegmenterController.SegmentNodes(doc).ToList();
			// The first three segment nodes are the heading, "Dig here." and "Plant there.", each
			// given a text and a status.
			for (int i = 0; i < 3; i++) {
				segments[i].InnerText = texts[i];
				LingoFile.SetStatusForSegment(segments[i], states[i]);
			}
			((XmlElement)doc.SelectSingleNode("//keyword")).SetAttribute("term", "Erde;Seed");
			doc.Save(topic);
			string xliff = XliffFile.XliffUrlFor(project.TargetFolder.AddFile("notes.txt")).ToFileSystemPath();
			// Only the target text changes; the unit keeps its needs-translation state.
			File.WriteAllText(xliff, File.ReadAllText(xliff).Replace("needs-translation\">Note.", "needs-translation\">Notiz."));

			Export(project, "Out");
			doc.Load(Path.Combine(mDir, "Out", "intro.htm"));
			var exported = ProjectSegmenterController.SegmentNodes(doc).Select(n => n.InnerText).ToList();
			// "Garten" gives a capital and 5 lower-case letters.
			Assert.Matches("^[A-Z][a-z]{5}$", exported[0]);
			// "Grabe hier." keeps its shape although its status is Untranslated.
			Assert.Matches("^[A-Z][a-z]{4} [a-z]{4}\\.$", exported[1]);
			// The scrambled text is as long as the accepted one.
			Assert.Equal(accepted.Length, exported[2].Length);
			Assert.DoesNotContain(exported, texts.Contains);
			// Each letter is drawn at random: some keep their own.
			Assert.Contains(Enumerable.Range(0, accepted.Length), i => char.IsLetter(accepted[i]) && exported[2][i] == accepted[i]);
			string[] terms = ((XmlElement)doc.SelectSingleNode("//keyword")).GetAttribute("term").Split(';');
			Assert.Matches("^[A-Z][a-z]{3}$", terms[0]);
			Assert.NotEqual("Erde", terms[0]);
			// The untranslated second term "Seed" is kept.
			Assert.Equal("Seed", terms[1]);
			string note = File.ReadAllLines(Path.Combine(mDir, "Out", "notes.txt"))[0];
			// "Notiz." is scrambled although its unit still needs translation.
			Assert.Matches("^[A-Z][a-z]{4}\\.$", note);
			Assert.NotEqual("Notiz.", note);
			Assert.False(File.Exists(Path.Combine(mDir, "Out", "blank.htm")));
			// The skipped topic is logged with its file name and the parser's error.
			Assert.Contains(mSaid, m => m.Contains("blank.htm: Root element is missing."));
		}

		/// <summary>A topic's head title is a row of its editor, and so one of the texts the project-wide jobs read.</summary>
		[Fact]
		public void ATranslatedTitleIsUploadedAndScrambledInATrialExport() {
			LingoProject project = LingoProject.Create(Generate("G", "intro.htm", "<html><head><title>Garden</title></head><body><p>Dig here.</p></body></html>"));
			string topic = Path.Combine(project.TargetFolder.ToFileSystemPath(), "intro.htm");
			XmlDocument doc = new XmlDocument();
			doc.Load(topic);
			XmlNode title = ProjectSegmenterController.SegmentNodes(doc).First();
			title.InnerText = "Garten";
			LingoFile.SetStatusForSegment(title, SegmentStatus.Finalized);
			doc.Save(topic);
			var tm = (LingoTranslationMemoryController)TranslationMemoryController.Create(new Url(Path.Combine(mDir, "tm.lidb")));
			try {
				// Uploads the project's texts; the title row is among them.
				new SelectionUploadController(project, tm, null).Process();
				Assert.Equal("Garten", tm.Suggest("en", TokenizedString.Create("Garden"), "de").Single().TargetSegment.DisplayString);
			} finally {
				tm.Close();
			}

			Export(project, "Out");
			// This export writes a single file, named after the export with the topic's extension.
			doc.Load(Path.Combine(mDir, "Out.htm"));
			string exported = doc.SelectSingleNode("//title").InnerText;
			Assert.Matches("^[A-Z][a-z]{5}$", exported);
			Assert.NotEqual("Garten", exported);
		}

		/// <summary>
		/// An alt or title text keeps no status: it is translated once its text is not its source's. Apply TM leaves it and does not
		/// count it, and the statistics count it translated, but not the sentence whose image's alt text alone is translated.
		/// The alt text of an image in a sentence that the same pass fills is written too, and a translation without a sentence's
		/// image leaves the rows after it in step.
		/// </summary>
		[Fact]
		public void AnAltOrTitleTextIsTranslatedOnceItsTextIsNotItsSources() {
			LingoProject project = LingoProject.Create(Generate("G", "anchor.htm", "<html><body><p>Water is deep.</body></html>", "basil.htm", "<html><body><p>Follow the <img src=\"path.png\" alt=\"Red path\" title=\"Path map\"/> to the pier.</p><p><img src=\"b.png\" alt=\"Basil leaves\"/> Pick the leaves before noon. <img src=\"c.png\" title=\"Full baskets\"/></p>"
				+ "<p>Tie the <img src=\"rope.png\" alt=\"Blue rope\"/> to the ring.</p></body></html>"));
			// A topic whose source copy is no XML (first in the project) is logged and passed over.
			File.WriteAllText(project.TargetFolder.AddFile("anchor.htm").ToFileSystemPath(), "<html><body><p>Water is deep.</p></body></html>");
			IUrl topic = project.TargetFolder.AddFile("basil.htm");
			// Whitespace is kept, so the sentences' InnerXml matches the tagged text the memory
			// receives.
			XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
			doc.Load(topic.ToFileSystemPath());
			string tie = ProjectSegmenterController.SegmentNodes(doc).Single(n => n.InnerText.StartsWith("Tie")).InnerXml;
			string follow = ProjectSegmenterController.SegmentNodes(doc).Single(n => n.InnerText.StartsWith("Follow")).InnerXml;
			var tm = (LingoTranslationMemoryController)TranslationMemoryController.Create(new Url(Path.Combine(mDir, "tm.lidb")));
			try {
				// The sentence is uploaded in tagged form, with its picture, so it matches the
				// topic's segment.
				tm.Upload("en", new TranslationSuggestion(TokenizedString.CreateFromTagged(follow), TokenizedString.Create("Folge dem Weg zum Steg."), 100), "de", OverwriteMode.Default);
				tm.Upload("en", new TranslationSuggestion(TokenizedString.Create("Red path"), TokenizedString.Create("Roter Weg"), 100), "de", OverwriteMode.Default);
				tm.Upload("en", new TranslationSuggestion(TokenizedString.Create("Basil leaves"), TokenizedString.Create("Basilikum"), 100), "de", OverwriteMode.Default);
				tm.Upload("en", new TranslationSuggestion(TokenizedString.Create("Full baskets"), TokenizedString.Create("Volle Körbe"), 100), "de", OverwriteMode.Default);
				// The translation keeps the picture's tag between its words.
				tm.Upload("en", new TranslationSuggestion(TokenizedString.CreateFromTagged(tie), TokenizedString.CreateFromTagged(tie.Replace("Tie the", "Binde das").Replace("to the ring.", "an den Ring.")), 100), "de", OverwriteMode.Default);
				tm.Upload("en", new TranslationSuggestion(TokenizedString.Create("Blue rope"), TokenizedString.Create("Blaues Seil"), 100), "de", OverwriteMode.Default);
				var apply = new ProjectSuggestionController(project, tm, 100);
				apply.Process();
				Assert.Equal(5, apply.ReplacedSegmentCount);
				doc.Load(topic.ToFileSystemPath());
				Assert.Equal("Basilikum", doc.SelectSingleNode("//img[@src='b.png']/@alt").Value);
				Assert.Equal("Blaues Seil", doc.SelectSingleNode("//img[@src='rope.png']/@alt").Value);
				// A translation typed over the alt text.
				ProjectSegmenterController.SegmentNodes(doc).Single(n => n.Value == "Basilikum").Value = "Basilienblätter";
				doc.Save(topic.ToFileSystemPath());
				apply = new ProjectSuggestionController(project, tm, 100);
				apply.Process();
				Assert.Equal(0, apply.ReplacedSegmentCount);
				// "Binde das  an den Ring." has two spaces because the picture between them has no
				// text.
				Assert.Equal(new[] { "Folge dem Weg zum Steg.", "Basilienblätter", "Volle Körbe", "Binde das  an den Ring.", "Blaues Seil" }, project.GetSegments(topic).Where(s => s.IsTranslated).Select(s => s.Target));
			} finally {
				tm.Close();
			}
		}

		[Fact]
		public void ExportAfterAJoinAndASplitKeepsEachLineAndBlockInPlace() {
			IUrl url = Generate("J", "a.txt", "One.\nTwo.\n\nThree.\nFour.\n", "b.xml", "<doc><p>First part. Second part.</p><note>Keep.</note></doc>");
			LingoProject project = LingoProject.Create(url);
			var main = new LingoMdiEditor { Dock = DockStyle.Fill };
			using (var form = new Form()) {
				form.Controls.Add(main);
				form.Show();
				main.OpenEditorForUrl(url);
				main.OpenEditorForUrl(Target(project, "a.txt"));
				var editor = (LingoXliffEditor)main.FindActiveContainedEditor();
				// Rows 1 and 2 are "Two." and "Three.", which lie across the blank line.
				editor.SourceSegmentTable.ClearSelection();
				editor.SourceSegmentTable.Rows[1].Selected = true;
				editor.SourceSegmentTable.Rows[2].Selected = true;
				Assert.True(CommandRouter.TryInvoke(editor, editor, new EditJoinSegmentsCommand()));
				Assert.True(CommandRouter.TryInvoke(main, main, new FileSaveCommand()));
				main.OpenEditorForUrl(Target(project, "b.xml"));
				// 12 is the length of "First part. " (5 letters, space, 5 characters, space), so
				// the paragraph splits into two units.
				LingoEditorTests.Split((LingoEditor)main.FindActiveContainedEditor(), 0, 12);
				Assert.True(CommandRouter.TryInvoke(main, main, new FileSaveCommand()));
			}
			// Both parts of the split paragraph translated (scrambled in trial); the untranslated texts stay as they are.
			string xliff = XliffFile.XliffUrlFor(Target(project, "b.xml")).ToFileSystemPath();
			// After the split, the two parts are units 1 and 2.
			Translate(xliff, "1", "Erster Teil.");
			Translate(xliff, "2", "Zweiter Teil.");
			Export(project, "Out");
			// The joined text stays on the first line. The second line's place is left empty, then
			// comes the blank line, then "Four.".
			Assert.Equal(new[] { "One.", "Two. Three.", "", "", "Four." }, File.ReadAllLines(Path.Combine(mDir, "Out", "a.txt")));
			XmlDocument doc = new XmlDocument();
			doc.Load(Path.Combine(mDir, "Out", "b.xml"));
			// Both scrambled parts stay in the one paragraph: "Erster Teil." and "Zweiter Teil."
			// keep their word shapes.
			Assert.Matches("^[A-Z][a-z]{5} [A-Z][a-z]{3}\\. [A-Z][a-z]{6} [A-Z][a-z]{3}\\.$", doc.SelectSingleNode("//p").InnerText);
			Assert.Equal("Keep.", doc.SelectSingleNode("//note").InnerText);
			// The exported XML carries the target language.
			Assert.Equal("de", doc.DocumentElement.GetAttribute("xml:lang"));
		}

		[Fact]
		public void AnExportedPictureIsItsTargetImage() {
			string image = Path.Combine(mDir, "shot.png");
			// A real 120 by 40 PNG, so the exported image can be loaded and measured.
			using (var bmp = new System.Drawing.Bitmap(120, 40))
				bmp.Save(image, System.Drawing.Imaging.ImageFormat.Png);
			File.WriteAllText(image + ".props", "<ImageProperties><TextLayer X='4' Y='4'>Click here</TextLayer></ImageProperties>");
			var generate = new GenerateDialog("en", "de", new UrlList { new Url(image) }, mDir, "Pic");
			RunToEnd(generate);
			LingoProject project = LingoProject.Create(generate.NewProjectUrl);
			// Unit 1 is the picture's text layer.
			Translate(XliffFile.XliffUrlFor(Target(project, "shot.png")).ToFileSystemPath(), "1", "Hier klicken");

			Export(project, "Out");
			// The single-file export is named after the export; the image keeps its size.
			using (var exported = new System.Drawing.Bitmap(Path.Combine(mDir, "Out.png"))) {
				Assert.Equal(120, exported.Width);
				Assert.Equal(40, exported.Height);
			}
		}
	}
}
