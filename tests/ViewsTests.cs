using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoEditorKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoMdiEditorKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;
using TELTATRO.XmlKit;
using Xunit;

namespace Tests {
	/// <summary>The rules the topic and page layout editors rest on.</summary>
	public class SegmentRulesTests {
		const string Topic = "<html xmlns:MadCap='" + XmlDocumentWrapper.MadCapURI + "'><head><title>Intro</title></head><body>{0}</body></html>";

		static XmlDocument Doc(string body) {
			var doc = new XmlDocument();
			doc.LoadXml(string.Format(Topic, body));
			return doc;
		}

		[Fact]
		public void SegmenterWrapsEachSentenceOfTheInnermostBlocksAndLeavesSegmentedOnesAlone() {
			XmlDocument doc = Doc("<div><p>One. Two <b>bold</b>! Three</p></div><p><MadCap:segment>Done.</MadCap:segment></p><ul><li>Item</li></ul>");
			XmlDocument seg = XmlSegmenter.Create("en").Segment(doc);
			var nsmgr = new XmlNamespaceManager(seg.NameTable);
			nsmgr.AddNamespace("MadCap", XmlDocumentWrapper.MadCapURI);
			Assert.Equal(new[] { "One.", "Two <b>bold</b>!", "Three", "Done.", "Item" }, seg.SelectNodes("//MadCap:segment", nsmgr).Cast<XmlNode>().Select(n => n.InnerXml));
			Assert.Equal("One. Two bold! Three", seg.SelectSingleNode("//p").InnerText);
			Assert.Empty(doc.SelectNodes("//MadCap:segment[. = 'One.']", nsmgr).Cast<XmlNode>());
			Assert.Equal("Intro", seg.SelectSingleNode("//title").InnerXml);
			Assert.Null(XmlSegmenter.Create(""));
		}

		[Fact]
		public void SegmentDataPairEachSourceNodeWithTheTargetNodeAtItsPath() {
			const string xpath = "descendant::head/title | descendant::MadCap:segment | descendant::img/@alt";
			XmlDocument source = Doc("<p><MadCap:segment>A</MadCap:segment><MadCap:segment>B</MadCap:segment></p><img alt='pic'/>");
			XmlDocument target = Doc("<p><MadCap:segment>A-de</MadCap:segment><MadCap:segment>B-de</MadCap:segment><MadCap:segment>C-de</MadCap:segment></p><img alt='Bild'/>");
			var nsmgr = new XmlNodeWrapper(source.DocumentElement).NamespaceManager;
			var data = SegmentDatum.GetSegmentData(xpath, nsmgr, source.DocumentElement, target.DocumentElement).ToList();

			Assert.True(SegmentDatum.IsMisaligned);
			Assert.Equal(new[] { "/html[1]/head[1]/title[1]", "/html[1]/body[1]/p[1]/MadCap:segment[1]", "/html[1]/body[1]/p[1]/MadCap:segment[2]", "/html[1]/body[1]/img[1]/@alt", "/html[1]/body[1]/p[1]/MadCap:segment[3]" },
				data.Select(d => d.SourceXpath));
			Assert.Equal(new[] { "Intro", "A-de", "B-de", "Bild", "C-de" }, data.Select(d => d.TargetNode.InnerText));
			Assert.Null(data.Last().SourceNode);
			Assert.Same(data[1].TargetNode, target.SelectSingleNode(data[1].SourceXpath, nsmgr));

			// Without a source version nothing pairs.
			data = SegmentDatum.GetSegmentData(xpath, nsmgr, null, target.DocumentElement).ToList();
			Assert.True(data.All(d => d.SourceNode == null));
			SegmentDatum.GetSegmentData(xpath, nsmgr, source.DocumentElement, source.DocumentElement).ToList();
			Assert.False(SegmentDatum.IsMisaligned);
		}
	}

	/// <summary>The Correction Editor and the report viewer, opened from the main window of a project.</summary>
	[Collection("UI")]
	public class ViewerTests : IDisposable {
		readonly string mDir = Path.Combine(Path.GetTempPath(), "viewstest" + Guid.NewGuid().ToString("N"));
		string mSaid;

		public ViewerTests() {
			Directory.CreateDirectory(Path.Combine(mDir, "Source"));
			Directory.CreateDirectory(Path.Combine(mDir, "Target"));
			UserAgent.Responder = (m, b) => { mSaid = m; return DialogResult.OK; };
		}

		public void Dispose() {
			UserAgent.Responder = null;
			Directory.Delete(mDir, true);
		}

		string Write(string name, string text) {
			string path = Path.Combine(mDir, name);
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>A main window holding a project (en to de) of the files named, each in Source and in Target.</summary>
		LingoMdiEditor OpenProject(params string[] names) {
			Write("P.liproj", "<LingoProject xml:lang='de' SourceLanguage='en'>" + string.Concat(names.Select(n =>
				"<ProjectFile Source='Source/" + n + "' Target='Target/" + n + "' segmentCount='1'/>")) + "</LingoProject>");
			var main = new LingoMdiEditor();
			var form = new Form { Width = 900, Height = 700 };
			main.Dock = DockStyle.Fill;
			form.Controls.Add(main);
			form.Show();
			main.OpenEditorForUrl(new Url(Path.Combine(mDir, "P.liproj")));
			return main;
		}

		[Fact]
		public void CorrectionEditorSavesTheFixedSourceAndCopiesItSegmentedToTheTarget() {
			string source = Write("Source/topic.htm", "<html><body><p>One. Two.</body></html>");
			LingoMdiEditor main = OpenProject("topic.htm");
			try {
				main.OpenEditorForUrl(new Url(source) { OpenAs = "fixxml" });
				var editor = main.ContainedEditors.OfType<LingoTextEditor>().Single();
				Assert.Equal("<html><body><p>One. Two.</body></html>", editor.TextBox.Text);

				// Broken XML is not copied.
				Assert.False(CommandRouter.TryInvoke(editor, editor, new FileCopyCorrectedToTargetCommand()));
				Assert.False(File.Exists(Path.Combine(mDir, "Target/topic.htm")));

				editor.TextBox.Text = "<html><body><p>One. Two.</p></body></html>";
				Assert.True(CommandRouter.TryInvoke(editor, editor, new FileSaveCommand()));
				Assert.Equal(editor.TextBox.Text, File.ReadAllText(source));
				Assert.Contains("reopening it from the file list", mSaid);
				var target = new XmlDocument();
				target.Load(Path.Combine(mDir, "Target/topic.htm"));
				Assert.Equal("de", target.DocumentElement.GetAttribute("xml:lang"));
				Assert.Equal(new[] { "One.", "Two." }, target.GetElementsByTagName("segment", XmlDocumentWrapper.MadCapURI).Cast<XmlNode>().Select(n => n.InnerText));
			} finally {
				main.FindForm().Dispose();
			}
		}
	}
}
