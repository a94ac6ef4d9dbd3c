using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.AppKit.Controls;
using TELTATRO.CoreKit;
using TELTATRO.XliffKit;
using TELTATRO.XmlKit;

namespace TELTATRO.LingoProjectKit {
	/// <summary>
	/// Writes a project's translations back in the form of its originals: a text or XML file gets
	/// the targets of its XLIFF in place of its source text, a topic is its translated copy. Several
	/// files go into a folder (keeping their place below Target), a single file to the destination
	/// itself. A picture is its target image. In trial mode the letters of every translated text
	/// (a text that is not its source's), whatever its status, are scrambled at random.
	/// </summary>
	public class ExportProjectController : Controller, IThreadController {
		static readonly Random sRandom = new Random();

		public ExportProjectController(LingoProject project, IUrl destination) {
			Project = project;
			Destination = destination;
		}

		public LingoProject Project { get; private set; }
		public IUrl Destination { get; private set; }

		/// <summary>The exported main file: the first target's export.</summary>
		public IUrl TargetFile { get; private set; }

		public void Run() {
			List<IUrl> targets = Project.TargetProjectFiles.ToList();
			bool folder = Project.RequiresFolderOnExport;
			ExecContext.SetStatus(string.Format("Exporting to {0}...", Destination.ToUIString()));
			ExecContext.SetProgress(0, targets.Count);
			foreach (IUrl target in targets) {
				ExecContext.ThrowOnAborted();
				ExecContext.SetStatus2(target.Name);
				IUrl output = folder ? target.ToReplacedPrefix(Project.TargetFolder, Destination) : Destination;
				Export(target, output);
				if (TargetFile == null)
					TargetFile = output;
				ExecContext.IncProgress(1);
			}
			ExecContext.SetStatus("Exported.");
		}

		void Export(IUrl target, IUrl output) {
			FileSystem.Shared.CreateDirectory(output.ToFolder());
			XliffFile xliff = XliffFile.GetXliff(target, Project.SourceLanguage, Project.Language);
			IUrl source = Project.GetSourceUrl(target);
			if (xliff != null && target.HasExtensionIn(LingoProject.ImageExtensionList)) {
				WritePicture(xliff, target, output);
				return;
			}
			if (xliff != null && source != null && source.DoesFileExist()) {
				if (source.HasExtensionIn("xml"))
					WriteXml(source, output, xliff.TranslationUnits.ToList(), Project.Language);
				else
					WriteText(source, output, xliff.TranslationUnits.ToList());
				return;
			}
			if (target.HasExtensionIn(LingoProject.TopicExtensionList) && GlobalVariables.InTrial) {
				XmlDocument doc = LingoProject.LoadTopic(target, ExecContext);
				if (doc == null)
					return;
				List<XmlNode> segments = ProjectSegmenterController.SegmentNodes(doc).ToList();
				XmlDocument sourceDoc = LingoProject.LoadTopic(source);
				var sources = sourceDoc == null ? new Dictionary<XmlNode, XmlNode>()
					: ProjectSegmenterController.SegmentPairs(sourceDoc, doc).Where(p => p.Value != null).ToDictionary(p => p.Value, p => p.Key);
				for (int i = 0; i < segments.Count; i++)
					if (!sources.ContainsKey(segments[i]) || segments[i].InnerText != sources[segments[i]].InnerText)
						foreach (XmlNode text in segments[i] is XmlAttribute ? segments[i].ChildNodes : segments[i].SelectNodes(".//text()"))
							text.Value = Scramble(text.Value);
				// The index keywords and concepts that are not the source topic's own.
				HashSet<string> terms = new HashSet<string>(LingoProject.Terms(source, "keyword").Concat(LingoProject.Terms(source, "concept")));
				foreach (XmlAttribute term in doc.SelectNodes("//*[local-name()='keyword' or local-name()='concept']/@term"))
					term.Value = string.Join(";", term.Value.Split(';').Select(t => terms.Contains(t.Trim()) ? t : Scramble(t)));
				doc.Save(output.ToFileSystemPath());
				return;
			}
			FileSystem.Shared.CopyFile(target, output);
		}

		/// <summary>A unit's target text; scrambled in trial mode unless it is the source's, whatever its state.</summary>
		static string Translation(TranslationUnit tu) {
			string text = Text(tu.Target.Segments);
			return Scrambles(tu) ? Scramble(text) : text;
		}

		/// <summary>The translations of a line's or block's units, one after the other.</summary>
		static string Translation(IEnumerable<TranslationUnit> units) {
			return string.Join(" ", units.Select(tu => Translation(tu)).Where(t => t.Length > 0));
		}

		/// <summary>
		/// The units of each line or block (by its text), in order: a unit goes where its source begins, its letters
		/// (spaces aside) counted on through the texts. So the parts of a split segment go together, and a joined
		/// segment to the first of its lines or blocks, the others getting none.
		/// </summary>
		static List<TranslationUnit>[] UnitsOf(List<string> texts, List<TranslationUnit> units) {
			List<TranslationUnit>[] of = texts.Select(t => new List<TranslationUnit>()).ToArray();
			int at = 0, place = 0, end = texts.Count > 0 ? Letters(texts[0]) : 0;
			foreach (TranslationUnit tu in units) {
				while (place < texts.Count - 1 && at >= end)
					end += Letters(texts[++place]);
				if (place < texts.Count)
					of[place].Add(tu);
				at += Letters(Text(tu.Source.Segments));
			}
			return of;
		}

		static int Letters(string text) {
			return text.Count(c => !char.IsWhiteSpace(c));
		}

		static bool Scrambles(TranslationUnit tu) {
			return GlobalVariables.InTrial && Text(tu.Target.Segments) != Text(tu.Source.Segments);
		}

		static string Text(IEnumerable<Segment> segments) {
			return string.Join(" ", segments.Select(s => s.DisplayString));
		}

		/// <summary>Replaces each letter by a random letter of the same case (which may be the letter itself).</summary>
		public static string Scramble(string text) {
			StringBuilder sb = new StringBuilder(text);
			lock (sRandom) {
				for (int i = 0; i < sb.Length; i++) {
					if (char.IsLetter(sb[i]))
						sb[i] = (char)((char.IsUpper(sb[i]) ? 'A' : 'a') + sRandom.Next(26));
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// The picture's target image. In trial mode it is drawn anew, in a temporary folder, from a
		/// copy of its XLIFF whose targets are scrambled.
		/// </summary>
		void WritePicture(XliffFile xliff, IUrl target, IUrl output) {
			if (!GlobalVariables.InTrial) {
				FileSystem.Shared.CopyFile(target, output);
				return;
			}
			IUrl work = Url.GenerateTemporaryDirectory("LINGOEXPORT");
			try {
				FileSystem.Shared.CopyFileToFolder(xliff.Url, work);
				FileSystem.Shared.CopyFileToFolder(xliff.Skeleton, work);
				XliffFile copy = XliffFile.GetXliff(work.AddFile(target.Name), Project.SourceLanguage, Project.Language);
				foreach (TranslationUnit tu in copy.TranslationUnits)
					tu.Target.Element.InnerText = Translation(tu);
				copy.Save();
				copy.Restore();
				FileSystem.Shared.CopyFile(work.AddFile(target.Name), output);
			} finally {
				FileSystem.Shared.DeleteFolder(work, true);
			}
		}

		/// <summary>The lines of the text with each non-blank line replaced by the translation of its units (UnitsOf).</summary>
		static void WriteText(IUrl source, IUrl output, List<TranslationUnit> units) {
			string[] lines = File.ReadAllLines(source.ToFileSystemPath());
			List<int> texts = Enumerable.Range(0, lines.Length).Where(i => lines[i].Trim().Length > 0).ToList();
			List<TranslationUnit>[] of = UnitsOf(texts.Select(i => lines[i]).ToList(), units);
			for (int i = 0; i < texts.Count; i++)
				lines[texts[i]] = lines[texts[i]].Replace(lines[texts[i]].Trim(), Translation(of[i]));
			File.WriteAllLines(output.ToFileSystemPath(), lines, new UTF8Encoding(false));
		}

		/// <summary>
		/// The document in the target language with each of its units' places (XliffGeneratorController.UnitNodes)
		/// holding the translation of its units (UnitsOf): a text node as its text, a block element as its content,
		/// the g and x tags standing for the block's own inline elements again.
		/// </summary>
		static void WriteXml(IUrl source, IUrl output, List<TranslationUnit> units, string language) {
			XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
			doc.Load(source);
			List<XmlNode> nodes = XliffGeneratorController.UnitNodes(doc);
			List<TranslationUnit>[] of = UnitsOf(nodes.Select(n => n is XmlElement ? n.InnerText : n.Value).ToList(), units);
			for (int i = 0; i < nodes.Count; i++) {
				XmlNode node = nodes[i];
				if (!(node is XmlElement)) {
					node.Value = node.Value.Replace(node.Value.Trim(), Translation(of[i]));
					continue;
				}
				List<XmlNode> inline = node.SelectNodes(".//*").Cast<XmlNode>().ToList();
				while (node.HasChildNodes)
					node.RemoveChild(node.FirstChild);
				foreach (TranslationUnit unit in of[i].Where(u => Text(u.Target.Segments).Length > 0)) {
					if (node.HasChildNodes)
						node.AppendChild(doc.CreateTextNode(" "));
					bool scramble = Scrambles(unit);
					foreach (Segment segment in unit.Target.Segments)
						PutInline(segment.Element, node, inline, scramble);
				}
			}
			doc.DocumentElement.SetAttribute("xml:lang", language);
			doc.Save(output.ToFileSystemPath());
		}

		/// <summary>Puts XLIFF inline markup into an element of the document: text, and for each g or x tag a copy of the inline element its id names.</summary>
		static void PutInline(XmlNode from, XmlNode to, List<XmlNode> inline, bool scramble) {
			foreach (XmlNode child in from.ChildNodes) {
				if (child is XmlElement) {
					int id;
					XmlNode original = int.TryParse(((XmlElement)child).GetAttribute("id"), out id) && id > 0 && id <= inline.Count ? inline[id - 1] : null;
					XmlNode copy = original == null ? to : to.AppendChild(original.CloneNode(false));
					PutInline(child, copy, inline, scramble);
				} else if (child is XmlCharacterData && !(child is XmlComment))
					to.AppendChild(to.OwnerDocument.CreateTextNode(scramble ? Scramble(child.Value) : child.Value));
			}
		}
	}
}
