/*
 * For each file, Process collects source and target segment pairs: all collected files when none
 * are given, and pairs from an XLIFF's aligned unit segments or from a topic and its source. It
 * keeps the pairs that TranslationSuggestion.IsTranslation accepts and uploads them file by file
 * through a BatchUploadController in default overwrite mode. UploadedTranslations sums the new,
 * updated and corrected counts over all files, and each file's counts are logged. A file whose XML
 * fails to parse is logged and skipped. Other files that are neither XLIFF nor existing topics are
 * skipped silently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;
using TELTATRO.TextUtilitiesKit;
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
				// The segment pairs of an XLIFF's units, or of a topic and its source.
				var segments = new List<KeyValuePair<ITokenizedString, ITokenizedString>>();
				if (xliff != null) {
					foreach (TranslationUnit tu in xliff.TranslationUnits)
						foreach (var pair in Segment.AlignSegments(tu.Source.Segments, tu.Target.Segments))
							segments.Add(new KeyValuePair<ITokenizedString, ITokenizedString>(pair.Key.TokenizedString, pair.Value.TokenizedString));
				} else if (file.HasExtensionIn(LingoProject.TopicExtensionList) && file.DoesFileExist()) {
					XmlDocument doc;
					var topic = ProjectSuggestionController.LoadTopicSegments(mProject, file, out doc, ExecContext);
					if (topic == null)
						continue;
					// Pairs whose other side is null are left out.
					foreach (var pair in topic.Where(p => p.Value != null))
						segments.Add(new KeyValuePair<ITokenizedString, ITokenizedString>(TokenizedString.CreateFromTagged(pair.Key.InnerXml), TokenizedString.CreateFromTagged(pair.Value.InnerXml)));
				} else
					continue;
				var pairs = new List<ITranslationSuggestion>();
				foreach (var pair in segments)
					if (TranslationSuggestion.IsTranslation(pair.Key, pair.Value))
						pairs.Add(new TranslationSuggestion(pair.Key, pair.Value, pairs.Count));
				var uploader = new BatchUploadController(mProject.SourceLanguage, mProject.Language, mTranslationMemory, OverwriteMode.Default);
				uploader.TranslationsToUpload = pairs;
				uploader.Upload();
				// Unchanged pairs are not counted; the log merges updated and corrected into one
				// number, so 3 new, 2 updated and 1 corrected show as "3 new, 3 updated".
				UploadedTranslations += uploader.NewCount + uploader.UpdatedCount + uploader.CorrectedCount;
				ExecContext.LogStandard("{0}: {1} new, {2} updated, {3} unchanged.", file.Name, uploader.NewCount, uploader.UpdatedCount + uploader.CorrectedCount, uploader.UnchangedCount);
			}
		}
	}
}
