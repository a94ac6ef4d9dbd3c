using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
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
}
