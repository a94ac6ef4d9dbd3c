using System;
using System.Diagnostics;

namespace TELTATRO.CoreKit {
	/// <summary>
	/// What a running job reports to: a progress dialog with two status lines, two progress bars
	/// and a log, or the main window's status bar.
	/// </summary>
	public interface IExecContextHost {
		void SetStatus(string text);
		void SetStatus2(string text);
		void SetProgress(int value, int maximum);
		void SetProgress2(int value, int maximum);
		void IncProgress(int step);
		void IncProgress2(int step);
		void LogStandard(string text);
		void LogException(object entry);
		bool UserAborted { get; }
	}

	/// <summary>Thrown by ExecContext.ThrowOnAborted when the user stopped the job.</summary>
	public class UserAbortedException : OperationCanceledException {
		public UserAbortedException() : base("The operation was cancelled by the user.") {
		}
	}

	/// <summary>
	/// The context a long job runs in: it passes status, progress and log lines on to its host
	/// and tells the job when the user aborted. Without a host the values are only kept here.
	/// </summary>
	public class ExecContext {
		readonly IExecContextHost mHost;

		public ExecContext() {
		}

		public ExecContext(IExecContextHost host) {
			mHost = host;
		}

		public IExecContextHost Host {
			get { return mHost; }
		}

		/// <summary>Called with each status text when there is no host (e.g. a status bar).</summary>
		public Action<string> StatusHandler { get; set; }

		public string Status { get; private set; }
		public string Status2 { get; private set; }
		public int Progress { get; private set; }
		public int Maximum { get; private set; }
		public int Progress2 { get; private set; }
		public int Maximum2 { get; private set; }

		/// <summary>Set to stop the job at its next ThrowOnAborted.</summary>
		public bool Aborted { get; set; }

		public bool IsAborted {
			get { return Aborted || (mHost != null && mHost.UserAborted); }
		}

		public void SetStatus(string text) {
			Status = text;
			if (mHost != null)
				mHost.SetStatus(text);
			else if (StatusHandler != null)
				StatusHandler(text);
		}

		public void SetStatus2(string text) {
			Status2 = text;
			if (mHost != null)
				mHost.SetStatus2(text);
		}

		public void SetStatus2(string format, params object[] args) {
			SetStatus2(string.Format(format, args));
		}

		public void SetProgress(int value, int maximum) {
			Progress = value;
			Maximum = maximum;
			if (mHost != null)
				mHost.SetProgress(value, maximum);
		}

		public void SetProgress2(int value, int maximum) {
			Progress2 = value;
			Maximum2 = maximum;
			if (mHost != null)
				mHost.SetProgress2(value, maximum);
		}

		public void IncProgress(int step) {
			Progress += step;
			if (mHost != null)
				mHost.IncProgress(step);
		}

		public void IncProgress2(int step) {
			Progress2 += step;
			if (mHost != null)
				mHost.IncProgress2(step);
		}

		public void LogStandard(string text) {
			if (mHost != null)
				mHost.LogStandard(text);
			else
				Trace.WriteLine(text);
		}

		public void LogStandard(string format, params object[] args) {
			LogStandard(string.Format(format, args));
		}

		/// <summary>Logs an error: a message text or a log entry the host knows.</summary>
		public void LogException(object entry) {
			if (mHost != null)
				mHost.LogException(entry);
			else
				Trace.WriteLine(entry);
		}

		public void ThrowOnAborted() {
			if (IsAborted)
				throw new UserAbortedException();
		}
	}
}
