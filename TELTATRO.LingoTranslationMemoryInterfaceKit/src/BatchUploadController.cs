using System;
using System.Collections.Generic;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.LingoTranslationMemoryInterfaceKit {
	public class UploadInfo : IUploadInfo {
		public UploadInfo(UploadStatus status, ITokenizedString translationMemorySegment) {
			Status = status;
			TranslationMemorySegment = translationMemorySegment;
		}

		public UploadStatus Status { get; private set; }
		public ITokenizedString TranslationMemorySegment { get; private set; }
	}

	/// <summary>
	/// Uploads pairs to a translation memory for one language pair and counts what became of
	/// them. Results are keyed by each pair's Rank (the caller's row index).
	/// </summary>
	public class BatchUploadController : Controller {
		readonly string mSourceLanguage;
		readonly string mTargetLanguage;
		readonly ITranslationMemoryController mTranslationMemory;
		readonly OverwriteMode mMode;

		public BatchUploadController(string sourceLanguage, string targetLanguage, ITranslationMemoryController translationMemory, OverwriteMode mode) {
			mSourceLanguage = sourceLanguage;
			mTargetLanguage = targetLanguage;
			mTranslationMemory = translationMemory;
			mMode = mode;
			Results = new Dictionary<int, IUploadInfo>();
		}

		public IEnumerable<ITranslationSuggestion> TranslationsToUpload { get; set; }

		/// <summary>What became of the last pair uploaded; null when none was.</summary>
		public IUploadInfo UploadInfo { get; private set; }
		public IDictionary<int, IUploadInfo> Results { get; private set; }
		public int NewCount { get; private set; }
		public int UpdatedCount { get; private set; }
		/// <summary>Pairs the memory held already, and those whose other translation it kept.</summary>
		public int UnchangedCount { get; private set; }
		public int CorrectedCount { get; private set; }

		public void Upload() {
			if (mTranslationMemory == null || TranslationsToUpload == null)
				return;
			foreach (ITranslationSuggestion t in TranslationsToUpload) {
				IUploadInfo info = mTranslationMemory.Upload(mSourceLanguage, t, mTargetLanguage, mMode);
				if (info == null)
					continue;
				Results[t.Rank] = info;
				UploadInfo = info;
				switch (info.Status) {
					case UploadStatus.New: NewCount++; break;
					case UploadStatus.Replaced: UpdatedCount++; break;
					case UploadStatus.Corrected: CorrectedCount++; break;
					case UploadStatus.Duplicate:
					case UploadStatus.Conflict: UnchangedCount++; break;
				}
			}
		}
	}
}
