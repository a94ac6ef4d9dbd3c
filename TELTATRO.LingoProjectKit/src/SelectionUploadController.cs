using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;
using TELTATRO.XliffKit;
using TranslationUnit = TELTATRO.XliffKit.TranslationUnit;

namespace TELTATRO.LingoProjectKit {
	/// <summary>
	/// Uploads the translated segment pairs of a project's files (all of them, or those chosen)
	/// to a translation memory, in the project's language pair.
	/// </summary>
	public class SelectionUploadController : Controller {
		readonly LingoProject mProject;
		readonly ITranslationMemoryController mTranslationMemory;
		readonly IEnumerable<IUrl> mFiles;

		/// <summary>Null files means every file of the project.</summary>
		public SelectionUploadController(LingoProject project, ITranslationMemoryController tm, IEnumerable<IUrl> files) {
			mProject = project;
			mTranslationMemory = tm;
			mFiles = files;
		}

		/// <summary>The pairs the memory took: added, replaced or corrected.</summary>
		public int UploadedTranslations { get; private set; }

		public void Process() {
			List<IUrl> files = (mFiles ?? mProject.CollectFiles()).ToList();
			ExecContext.SetProgress2(0, files.Count);
			foreach (IUrl file in files) {
				ExecContext.ThrowOnAborted();
				ExecContext.IncProgress2(1);
				ExecContext.SetStatus2(file.Name);
				XliffFile xliff;
				try {
					xliff = XliffFile.GetXliff(file, mProject.SourceLanguage, mProject.Language);
				} catch (XmlException e) {
					ExecContext.LogException(string.Format("{0}: {1}", file.ToUIString(), e.Message));
					continue;
				}
				if (xliff == null)
					continue;
				// A segment not translated yet holds a copy of its source: it is not a translation.
				var pairs = new List<ITranslationSuggestion>();
				foreach (TranslationUnit tu in xliff.TranslationUnits)
					foreach (var pair in Segment.AlignSegments(tu.Source.Segments, tu.Target.Segments)) {
						ITokenizedString source = pair.Key.TokenizedString;
						ITokenizedString target = pair.Value.TokenizedString;
						if (!source.IsEmpty && !target.IsEmpty && !source.Equals(target))
							pairs.Add(new TranslationSuggestion(source, target, pairs.Count));
					}
				var uploader = new BatchUploadController(mProject.SourceLanguage, mProject.Language, mTranslationMemory, OverwriteMode.Default);
				uploader.TranslationsToUpload = pairs;
				uploader.Upload();
				UploadedTranslations += uploader.NewCount + uploader.UpdatedCount + uploader.CorrectedCount;
				ExecContext.LogStandard("{0}: {1} new, {2} updated, {3} unchanged.", file.Name, uploader.NewCount, uploader.UpdatedCount + uploader.CorrectedCount, uploader.UnchangedCount);
			}
		}
	}
}
