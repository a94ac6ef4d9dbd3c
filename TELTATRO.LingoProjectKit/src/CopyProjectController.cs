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

		public CopyProjectController(IUrl originalFolder, IEnumerable<IUrl> files, IUrl targetFolder, string language)
			: this(originalFolder, files, targetFolder, language, true) {
		}

		/// <summary>With ignoreXliff false, the XLIFF and skeleton the project wrote beside a file go along with it.</summary>
		public CopyProjectController(IUrl originalFolder, IEnumerable<IUrl> files, IUrl targetFolder, string language, bool ignoreXliff) {
			IgnoreXliff = ignoreXliff;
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
		public bool IgnoreXliff { get; private set; }

		/// <summary>A file already in the target folder is kept, not copied over.</summary>
		public bool LeaveExisting { get; set; }

		/// <summary>The copies of XML files keep their language.</summary>
		public bool SkipLanguageUpdating { get; set; }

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
				if (LeaveExisting && target.DoesFileExist()) {
					ExecContext.IncProgress2(1);
					continue;
				}
				FileSystem.Shared.CopyFile(file, target);
				mCopiedFiles.Add(target);
				// A picture's property file (its text layers) goes with it.
				IUrl props = FileSystem.Shared.GetFilePropertyFile(file);
				if (props.DoesFileExist())
					FileSystem.Shared.CopyFile(props, props.ToReplacedPrefix(OriginalFolder, TargetFolder));
				if (!IgnoreXliff) {
					IUrl xlf = file.AddExtension(XliffGeneratorController.XliffExtension);
					foreach (IUrl beside in new[] { xlf, xlf.ToExtension(TELTATRO.XliffKit.XliffFile.SkeletonExtension) })
						if (beside.DoesFileExist())
							FileSystem.Shared.CopyFile(beside, beside.ToReplacedPrefix(OriginalFolder, TargetFolder));
				}
				if (IsXml(file) && !SkipLanguageUpdating && !BadXmlFiles.ContainsKey(file)) {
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
