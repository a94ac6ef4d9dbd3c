/*
 * Checks each existing topic or .xml file and records, for each file, the element names found
 * beside non-blank text, that is, inline markup, in a StringList split by semicolons. The search
 * starts at the body child when the root has one. Files that do not parse are skipped, and files
 * without inline tags get no entry in TaggedFiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.LingoProjectKit {
	/// <summary>Finds the inline markup tags each XML file of a list uses inside its text.</summary>
	public class FileTagScannerController : Controller {
		readonly List<IUrl> mFiles;

		public FileTagScannerController(IEnumerable<IUrl> files) {
			mFiles = files.ToList();
			TaggedFiles = new Dictionary<IUrl, StringList>();
		}

		public IDictionary<IUrl, StringList> TaggedFiles { get; private set; }

		public void Scan() {
			ExecContext.SetProgress2(0, mFiles.Count);
			foreach (IUrl file in mFiles) {
				ExecContext.ThrowOnAborted();
				// Progress moves before the checks, so skipped files still count.
				ExecContext.IncProgress2(1);
				if (!file.DoesFileExist() || !(file.HasExtensionIn(LingoProject.TopicExtensionList) || file.HasExtensionIn("xml")))
					continue;
				XmlDocument doc = new XmlDocument();
				try {
					doc.Load(file);
				} catch (XmlException) {
					continue;
				}
				XmlNode root = doc.DocumentElement.LookupChild("body") ?? doc.DocumentElement;
				StringList tags = new StringList(';');
				// Inline tags: elements that stand within text.
				foreach (XmlNode n in root.SelectNodes(".//*"))
					if (n.ParentNode.ChildNodes.Cast<XmlNode>().Any(c => c.NodeType == XmlNodeType.Text && c.Value.Trim().Length > 0))
						tags.AddUnique(n.Name);
				if (tags.Count > 0)
					TaggedFiles[file] = tags;
			}
		}
	}
}
