using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using TELTATRO.AppKit;

namespace TELTATRO.LingoTranslationMemoryInterfaceKit {
	/// <summary>
	/// Asks the translation memory for the suggestions of one row's segment away from the UI
	/// thread. Results holds what the caller seeded it with until the memory has answered, then
	/// the memory's suggestions, best first.
	/// </summary>
	public class SuggestionBackgroundWorker : BackgroundWorker {
		readonly ITranslationMemoryController mTranslationMemory;
		readonly string mSourceLanguage;
		readonly string mTargetLanguage;

		public SuggestionBackgroundWorker(ITranslationMemoryController translationMemory, int rowIndex, string sourceLanguage, ITokenizedString segment, string targetLanguage) {
			mTranslationMemory = translationMemory;
			RowIndex = rowIndex;
			mSourceLanguage = sourceLanguage;
			Segment = segment;
			mTargetLanguage = targetLanguage;
			WorkerSupportsCancellation = true;
		}

		public int RowIndex { get; private set; }
		public ITokenizedString Segment { get; private set; }
		public IList<ITranslationSuggestion> Results { get; set; }

		protected override void OnDoWork(DoWorkEventArgs e) {
			base.OnDoWork(e);
			if (mTranslationMemory == null || Segment == null || Segment.IsEmpty)
				return;
			IList<ITranslationSuggestion> found = mTranslationMemory.Suggest(mSourceLanguage, Segment, mTargetLanguage);
			if (CancellationPending) {
				e.Cancel = true;
				return;
			}
			e.Result = found;
		}

		protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e) {
			if (e.Error == null && !e.Cancelled && e.Result != null) {
				Results = ((IList<ITranslationSuggestion>)e.Result).OrderByDescending(t => t.Rank).ToList();
			}
			base.OnRunWorkerCompleted(e);
		}
	}
}
