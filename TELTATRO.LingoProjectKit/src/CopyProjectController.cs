using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.LingoProjectKit {
	/// <summary>
	/// Copies the translatable files of a folder into another (a project's Source or Target),
	/// marking the copies of XML files with the language and noting the files whose XML is bad.
	/// </summary>
	public class CopyProjectController : Controller {
		readonly UrlList mFiles;
		readonly List<IUrl> mCopiedFiles = new List<IUrl>();

		public CopyProjectController(IUrl originalFolder, IEnumerable<IUrl> files, IUrl targetFolder, string language) {
			OriginalFolder = originalFolder;
			TargetFolder = targetFolder;
			Language = language;
			mFiles = new UrlList();
			mFiles.AddRange(files.Where(u => u.HasExtensionIn(LingoProject.TranslatableExtensionList)));
			BadXmlFiles = new Dictionary<IUrl, XmlException>();
		}

		public IUrl OriginalFolder { get; private set; }
		public IUrl TargetFolder { get; private set; }
		public string Language { get; private set; }

		/// <summary>The names of the files to copy, for the log.</summary>
		public string OriginalFiles {
			get { return string.Join(", ", mFiles.Select(u => u.Name)); }
		}

		/// <summary>Where each file goes, in the order of the files.</summary>
		public IEnumerable<Url> TargetFiles {
			get { return mFiles.Select(u => u.ToReplacedPrefix(OriginalFolder, TargetFolder).ToUrl()); }
		}

		/// <summary>The copies made, in the target folder.</summary>
		public IEnumerable<IUrl> CopiedFiles {
			get { return mCopiedFiles; }
		}

		/// <summary>Files whose XML could not be read, by their original url.</summary>
		public Dictionary<IUrl, XmlException> BadXmlFiles { get; set; }

		static bool IsXml(IUrl u) {
			return u.HasExtensionIn(LingoProject.TopicExtensionList) || u.HasExtensionIn("xml");
		}

		public void Copy() {
			FileSystem.Shared.CreateDirectory(TargetFolder);
			ExecContext.SetProgress2(0, mFiles.Count);
			foreach (IUrl file in mFiles) {
				ExecContext.ThrowOnAborted();
				ExecContext.SetStatus2(file.Name);
				IUrl target = file.ToReplacedPrefix(OriginalFolder, TargetFolder);
				FileSystem.Shared.CopyFile(file, target);
				mCopiedFiles.Add(target);
				if (IsXml(file) && !BadXmlFiles.ContainsKey(file)) {
					try {
						XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
						doc.Load(target);
						doc.DocumentElement.SetAttribute("xml:lang", Language);
						doc.Save(target);
					} catch (XmlException e) {
						BadXmlFiles[file] = e;
					}
				}
				ExecContext.IncProgress2(1);
			}
		}
	}
}
