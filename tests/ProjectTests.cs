using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoControlsKit;
using TELTATRO.LingoProjectKit;
using TELTATRO.XmlKit;
using Xunit;

namespace Tests {
	[Collection("UI")]
	public class ProjectTests : IDisposable {
		readonly string mDir = Path.Combine(Path.GetTempPath(), "projtest" + Guid.NewGuid().ToString("N"));

		public ProjectTests() {
			Directory.CreateDirectory(Path.Combine(mDir, "in"));
		}

		public void Dispose() {
			Directory.Delete(mDir, true);
		}

		string Write(string name, string text) {
			string path = Path.Combine(mDir, "in", name);
			File.WriteAllText(path, text);
			return path;
		}

		static T Find<T>(Control parent, string name) where T : Control {
			return (T)parent.Controls.Find(name, true).First();
		}

		[Fact]
		public void WizardCollectsFilesLanguagesNameAndFolderAndRemembersTheLanguages() {
			string txt = Write("notes.txt", "Hello.");
			var wizard = new NewProjectWizardDialog();
			wizard.Show();
			try {
				Assert.False(((Button)wizard.AcceptButton).Enabled);
				var start = wizard.FindPage("Start");
				Find<ListBox>(start, "attribute_SourceFiles").Items.Add(txt);
				start.UpdateUI(null);
				wizard.GoNext();
				var lang = wizard.CurrentPage;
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

		[Fact]
		public void WizardStaysOnAPageWhoseInputIsMissing() {
			string warned = null;
			UserAgent.Responder = (m, b) => { warned = m; return DialogResult.OK; };
			var wizard = new NewProjectWizardDialog();
			wizard.Show();
			try {
				wizard.GoNext();
				Assert.Equal("Start", wizard.CurrentPageName);
				Assert.Contains("files to translate", warned);
			} finally {
				UserAgent.Responder = null;
				wizard.Dispose();
			}
		}

		/// <summary>The controllers in the order project creation runs them.</summary>
		[Fact]
		public void ControllersMakeAProjectFromATextFileAndATopic() {
			var files = new UrlList { new Url(Write("notes.txt", "First line.\n\nSecond line.\n")),
				new Url(Write("topic.htm", "<html><body><h1>Title</h1><p>One. Two.</p><p>Bad &amp; good <b>bold</b>.</p></body></html>")),
				new Url(Write("broken.htm", "<html><p>open</html>")) };
			IUrl baseUrl = new Url(mDir).AddFolder("P.lingo");
			var src = new CopyProjectController(files[0].ToFolder(), files, baseUrl.AddFolder("Source"), "en");
			var tgt = new CopyProjectController(baseUrl.AddFolder("Source"), src.TargetFiles, baseUrl.AddFolder("Target"), "de");
			src.Copy();
			Assert.Equal(new[] { "broken.htm" }, src.BadXmlFiles.Keys.Select(u => u.Name));

			var seg = new ProjectSegmenterController(src.TargetFolder, "en", src.BadXmlFiles.Keys.Select(u => u.ToReplacedPrefix(src.OriginalFolder, src.TargetFolder)).ToList());
			seg.Segment();
			tgt.Copy();
			var xlif = new XliffGeneratorController(tgt.TargetFolder, "en", "de", string.Join(";", ProjectSegmenterController.FilterList) + ";*.props");
			xlif.Generate();
			var counts = seg.SegmentedFiles.Concat(xlif.GeneratedXliffs.Select(x => new KeyValuePair<IUrl, int>(x.Original, x.Count))).ToList();

			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<LingoProject/>");
			doc.DocumentElement.SetAttribute("xml:lang", "de");
			var t = tgt.TargetFiles.GetEnumerator();
			foreach (IUrl su in src.TargetFiles) {
				t.MoveNext();
				XmlNode node = doc.DocumentElement.AddChild("ProjectFile");
				node.SetAttribute("Source", baseUrl, su);
				node.SetAttribute("Target", baseUrl, t.Current);
			}
			IUrl projectUrl = baseUrl.AddFile("P.liproj");
			doc.Save(projectUrl);
			var tagger = new FileTagScannerController(counts.Select(k => k.Key));
			tagger.Scan();
			LingoProject project = LingoProject.Create(projectUrl);
			project.AddFiles(src.OriginalFolder, counts, tagger.TaggedFiles);

			project = LingoProject.Create(projectUrl);
			Assert.Equal("de", project.Language);
			var byName = project.Files.ToDictionary(f => f.Source.Name);
			Assert.Equal(Path.Combine(baseUrl.ToString(), "Target", "notes.txt"), byName["notes.txt"].Target.ToString());
			Assert.Equal(2, byName["notes.txt"].SegmentCount);
			Assert.Equal(4, byName["topic.htm"].SegmentCount);
			Assert.Equal(new[] { "b" }, byName["topic.htm"].Tags);
			Assert.Contains("One. Two.", File.ReadAllText(byName["topic.htm"].Target.ToFileSystemPath()));

			XmlDocument xlf = new XmlDocument();
			xlf.Load(Path.Combine(baseUrl.ToString(), "Target", "notes.txt.xlf"));
			var ns = new XmlNamespaceManager(xlf.NameTable);
			ns.AddNamespace("x", XliffGeneratorController.XliffNamespace);
			Assert.Equal(new[] { "First line.", "Second line." }, xlf.SelectNodes("//x:trans-unit/x:source", ns).Cast<XmlNode>().Select(n => n.InnerText));
			Assert.Equal("de", xlf.SelectSingleNode("//x:file/@target-language", ns).Value);
		}

		[Fact]
		public void AnOfficeDocumentIsRefusedWhileNoOfficeSuiteIsInstalled() {
			string said = null;
			UserAgent.Responder = (m, b) => { said = m; return DialogResult.OK; };
			try {
				using (var d = new Dialog()) {
					Assert.True(d.LackingOffice(new Url(Write("a.docx", "x"))));
					Assert.Contains("office suite", said);
					Assert.False(d.LackingOffice(null));
					Assert.False(d.LackingOffice(new Url(Write("a.txt", "x"))));
				}
			} finally {
				UserAgent.Responder = null;
			}
		}

		[Fact]
		public void OpeningAProjectFileThatIsNotThereIsReported() {
			Assert.Throws<FileNotFoundException>(() => LingoProject.Create(new Url(Path.Combine(mDir, "none.liproj"))));
		}
	}
}
