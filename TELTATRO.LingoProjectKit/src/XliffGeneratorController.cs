using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using TELTATRO.CoreKit;
using TELTATRO.XmlKit;
using TELTATRO.XliffKit;

namespace TELTATRO.LingoProjectKit {
	/// <summary>An XLIFF written for a file: the file, the XLIFF and its number of units.</summary>
	public class GeneratedXliff {
		public IUrl Original { get; set; }
		public IUrl SourceUrl { get; set; }
		public int Count { get; set; }
	}

	/// <summary>
	/// Writes an XLIFF 1.2 file beside each plain text and XML file of a folder: a trans-unit per
	/// text line (plain text) or, in XML, per innermost block element (as the topic segmenter knows
	/// them; its inline elements become g and x tags) and per text node outside one, its target
	/// prefilled with the source. An image with
	/// a property file gets an XLIFF (datatype image) of its text layers and a skeleton (name.ext.skl)
	/// that holds the background image and where each layer is drawn. The property file lists the
	/// layers, one text each with the point where it is drawn:
	/// &lt;ImageProperties&gt;&lt;TextLayer X="10" Y="20"&gt;Click here&lt;/TextLayer&gt;&lt;/ImageProperties&gt;
	/// </summary>
	public class XliffGeneratorController : Controller {
		public const string XliffNamespace = "urn:oasis:names:tc:xliff:document:1.2";
		public const string XliffExtension = "xlf";

		readonly IUrl mFolder;
		readonly string mExclude;
		readonly List<GeneratedXliff> mGenerated = new List<GeneratedXliff>();

		public XliffGeneratorController(IUrl folder, string sourceLanguage, string targetLanguage) : this(folder, sourceLanguage, targetLanguage, null) {
		}

		public XliffGeneratorController(IUrl folder, string sourceLanguage, string targetLanguage, string exclude) {
			mFolder = folder;
			SourceLanguage = sourceLanguage;
			TargetLanguage = targetLanguage;
			mExclude = exclude;
		}

		public string SourceLanguage { get; private set; }
		public string TargetLanguage { get; private set; }

		public IEnumerable<GeneratedXliff> GeneratedXliffs {
			get { return mGenerated; }
		}

		public void Generate() {
			Regex excluded = string.IsNullOrEmpty(mExclude) ? null : new Regex("^(" + string.Join("|",
				mExclude.Split(';').Where(p => p.Length > 0).Select(p => Regex.Escape(p).Replace(@"\*", ".*").Replace(@"\?", "."))) + ")$", RegexOptions.IgnoreCase);
			UrlList files = FileSystem.Shared.CollectFiles(mFolder, string.Join(";", LingoProject.XliffSourceExtensionList.Concat(LingoProject.ImageExtensionList).Select(e => "*." + e)), FileTreeOperation.SkipHidden);
			ExecContext.SetProgress2(0, files.Count);
			foreach (IUrl file in files) {
				ExecContext.ThrowOnAborted();
				ExecContext.IncProgress2(1);
				if (excluded != null && excluded.IsMatch(file.Name))
					continue;
				bool image = file.HasExtensionIn(LingoProject.ImageExtensionList);
				if (image && !FileSystem.Shared.GetFilePropertyFile(file).DoesFileExist())
					continue;
				ExecContext.SetStatus2(file.Name);
				List<string> units;
				List<XmlNode> layers = null;
				try {
					if (image) {
						layers = TextLayers(file);
						units = layers.Select(l => SecurityElement.Escape(l.InnerText.Trim())).ToList();
					} else
						units = file.HasExtensionIn("xml") ? XmlUnits(file) : TextUnits(file);
				} catch (XmlException e) {
					ExecContext.LogException(string.Format("{0}: {1}", file.ToUIString(), e.Message));
					continue;
				}
				IUrl xlf = file.AddExtension(XliffExtension);
				Write(file, xlf, units);
				if (image)
					WriteSkeleton(file, xlf, layers);
				mGenerated.Add(new GeneratedXliff { Original = file, SourceUrl = xlf, Count = units.Count });
			}
		}

		static List<string> TextUnits(IUrl file) {
			return File.ReadAllLines(file.ToFileSystemPath()).Select(l => l.Trim()).Where(l => l.Length > 0).Select(SecurityElement.Escape).ToList();
		}

		static List<string> XmlUnits(IUrl file) {
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			return UnitNodes(doc).Select(n => n is XmlElement ? Inline(n, new List<XmlNode>(n.SelectNodes(".//*").Cast<XmlNode>())).Trim() : SecurityElement.Escape(n.Value.Trim())).ToList();
		}

		/// <summary>
		/// The nodes of an XML document that are its units, in order: the innermost block element
		/// around a text, whole (as the topic segmenter segments it), else the text node itself.
		/// </summary>
		public static List<XmlNode> UnitNodes(XmlDocument doc) {
			List<XmlNode> units = new List<XmlNode>();
			foreach (XmlNode text in doc.SelectNodes("//text()")) {
				if (text.Value.Trim().Length == 0)
					continue;
				XmlNode block = text.ParentNode;
				while (block is XmlElement && !XmlSegmenter.BlockElements.Contains(block.LocalName))
					block = block.ParentNode;
				if (!(block is XmlElement) || block.SelectNodes(".//*").Cast<XmlNode>().Any(e => XmlSegmenter.BlockElements.Contains(e.LocalName)))
					block = text;
				if (!units.Contains(block))
					units.Add(block);
			}
			return units;
		}

		/// <summary>The content of an element as XLIFF inline markup: an inline element is a g tag (an empty one an x tag) whose id is its place in the list of the unit's elements.</summary>
		static string Inline(XmlNode node, List<XmlNode> inline) {
			StringBuilder sb = new StringBuilder();
			foreach (XmlNode child in node.ChildNodes) {
				if (child is XmlElement) {
					int id = inline.IndexOf(child) + 1;
					sb.Append(child.HasChildNodes ? string.Format("<g id=\"{0}\">{1}</g>", id, Inline(child, inline)) : string.Format("<x id=\"{0}\"/>", id));
				} else if (child is XmlCharacterData && !(child is XmlComment))
					sb.Append(SecurityElement.Escape(child.Value));
			}
			return sb.ToString();
		}

		static List<XmlNode> TextLayers(IUrl image) {
			XmlDocument doc = new XmlDocument();
			doc.Load(FileSystem.Shared.GetFilePropertyFile(image));
			return doc.SelectNodes("//TextLayer").Cast<XmlNode>().ToList();
		}

		/// <summary>
		/// The skeleton of a picture: its background image (kept in the skeleton, so the drawn target
		/// can replace the image file) and a TextLayer per unit, with the unit's id and the point.
		/// </summary>
		static void WriteSkeleton(IUrl image, IUrl xlf, List<XmlNode> layers) {
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<Picture><img/></Picture>");
			doc.ReplaceBackgroundImage(image);
			int id = 1;
			foreach (XmlNode layer in layers) {
				XmlNode skl = doc.DocumentElement.AddChild("TextLayer");
				skl.SetAttribute("id", id++);
				skl.SetAttribute("X", XmlNodeWrapper.GetAttributeString(layer, "X", "0"));
				skl.SetAttribute("Y", XmlNodeWrapper.GetAttributeString(layer, "Y", "0"));
			}
			doc.Save(xlf.ToExtension(XliffFile.SkeletonExtension));
		}

		void Write(IUrl original, IUrl xlf, List<string> units) {
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<xliff version=\"1.2\" xmlns=\"" + XliffNamespace + "\"><file><body/></file></xliff>");
			XmlNode file = doc.DocumentElement.LookupChild("file");
			file.SetAttribute("original", original.Name);
			file.SetAttribute("source-language", SourceLanguage);
			file.SetAttribute("target-language", TargetLanguage);
			bool image = original.HasExtensionIn(LingoProject.ImageExtensionList);
			file.SetAttribute("datatype", image ? "image" : original.HasExtensionIn("xml") ? "xml" : "plaintext");
			XmlNode body = file.LookupChild("body");
			if (image)
				file.InsertBefore(doc.CreateElement("header", XliffNamespace), body).AddChild("skl").AddChild("external-file").SetAttribute("href", xlf.ToExtension(XliffFile.SkeletonExtension).Name);
			int id = 1;
			foreach (string text in units) {
				XmlNode tu = body.AddChild("trans-unit");
				tu.SetAttribute("id", id++);
				tu.AddChild("source").InnerXml = text;
				XmlNode target = tu.AddChild("target");
				target.SetAttribute("state", "needs-translation");
				target.InnerXml = text;
			}
			doc.Save(xlf);
		}
	}
}
