using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

using TELTATRO.CoreKit;
using TELTATRO.XliffKit;
using TELTATRO.XmlKit;

namespace TELTATRO.LingoProjectKit {
	/// <summary>
	/// Writes a translation bundle: a zip of the files a translator works on (the XLIFF of a file
	/// that has one, else its target), each under its path in the project folder, into the project's
	/// exporting folder, which holds the bundles out for translation.
	/// </summary>
	public class NewBundleController : Controller {
		public NewBundleController(LingoProject project, IEnumerable<IUrl> files) {
			Project = project;
			Files = (files ?? project.CollectFiles()).ToList();
		}

		public LingoProject Project { get; private set; }
		public IList<IUrl> Files { get; private set; }

		/// <summary>The bundle written.</summary>
		public IUrl Bundle { get; private set; }

		public void Process() {
			IUrl bundle = Project.NewBundleUrl;
			FileSystem.Shared.CreateDirectory(bundle.ToFolder());
			ExecContext.SetProgress2(0, Files.Count);
			using (ZipArchive zip = ZipFile.Open(bundle.ToFileSystemPath(), ZipArchiveMode.Create)) {
				foreach (IUrl file in Files) {
					ExecContext.ThrowOnAborted();
					IUrl xliff = XliffFile.XliffUrlFor(file);
					IUrl entry = xliff.DoesFileExist() ? xliff : file;
					if (entry.DoesFileExist())
						zip.CreateEntryFromFile(entry.ToFileSystemPath(), XmlNodeWrapper.MakeRelative(Project.BaseUrl, entry));
					ExecContext.IncProgress2(1);
				}
			}
			Bundle = bundle;
			ExecContext.LogStandard(string.Format("Wrote the bundle {0}", bundle.ToUIString()));
		}
	}
}
