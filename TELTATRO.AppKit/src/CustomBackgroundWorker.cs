using System.ComponentModel;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit {
	/// <summary>A background worker that reports through an ExecContext and, once cancelled, no longer tells of its completion.</summary>
	public class CustomBackgroundWorker : BackgroundWorker {
		bool mCancelled;

		public CustomBackgroundWorker(ExecContext execContext) {
			ExecContext = execContext;
			WorkerSupportsCancellation = true;
		}

		public ExecContext ExecContext { get; private set; }

		/// <summary>Asks the work to stop; its result, when it comes, is dropped.</summary>
		public void CancelThreadAsync() {
			mCancelled = true;
			if (IsBusy)
				CancelAsync();
		}

		protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e) {
			if (!mCancelled)
				base.OnRunWorkerCompleted(e);
		}
	}
}
