using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.LingoProjectKit {
	/// <summary>An XLIFF written for a file: the file, the XLIFF and its number of units.</summary>
	public class GeneratedXliff {
		public IUrl Original { get; set; }
		public IUrl SourceUrl { get; set; }
		public int Count { get; set; }
	}

	/// <summary>
	/// Writes an XLIFF 1.2 file beside each plain text and XML file of a folder: a trans-unit per
	/// text line (plain text) or text node (XML), its target prefilled with the source.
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
			UrlList files = FileSystem.Shared.CollectFiles(mFolder, string.Join(";", LingoProject.XliffSourceExtensionList.Select(e => "*." + e)), FileTreeOperation.SkipHidden);
			ExecContext.SetProgress2(0, files.Count);
			foreach (IUrl file in files) {
				ExecContext.ThrowOnAborted();
				ExecContext.IncProgress2(1);
				if (excluded != null && excluded.IsMatch(file.Name))
					continue;
				ExecContext.SetStatus2(file.Name);
				List<string> units;
				try {
					units = file.HasExtensionIn("xml") ? XmlUnits(file) : TextUnits(file);
				} catch (XmlException e) {
					ExecContext.LogException(string.Format("{0}: {1}", file.ToUIString(), e.Message));
					continue;
				}
				IUrl xlf = file.AddExtension(XliffExtension);
				Write(file, xlf, units);
				mGenerated.Add(new GeneratedXliff { Original = file, SourceUrl = xlf, Count = units.Count });
			}
		}

		static List<string> TextUnits(IUrl file) {
			return File.ReadAllLines(file.ToFileSystemPath()).Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
		}

		static List<string> XmlUnits(IUrl file) {
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			return doc.SelectNodes("//text()").Cast<XmlNode>().Select(n => n.Value.Trim()).Where(s => s.Length > 0).ToList();
		}

		void Write(IUrl original, IUrl xlf, List<string> units) {
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<xliff version=\"1.2\" xmlns=\"" + XliffNamespace + "\"><file><body/></file></xliff>");
			XmlNode file = doc.DocumentElement.LookupChild("file");
			file.SetAttribute("original", original.Name);
			file.SetAttribute("source-language", SourceLanguage);
			file.SetAttribute("target-language", TargetLanguage);
			file.SetAttribute("datatype", original.HasExtensionIn("xml") ? "xml" : "plaintext");
			XmlNode body = file.LookupChild("body");
			int id = 1;
			foreach (string text in units) {
				XmlNode tu = body.AddChild("trans-unit");
				tu.SetAttribute("id", id++);
				tu.AddChild("source").InnerText = text;
				XmlNode target = tu.AddChild("target");
				target.SetAttribute("state", "needs-translation");
				target.InnerText = text;
			}
			doc.Save(xlf);
		}
	}
}
