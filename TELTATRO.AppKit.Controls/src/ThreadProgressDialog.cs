using System;
using System.Drawing;
using System.Windows.Forms;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit.Controls {
	/// <summary>A job a ThreadProgressDialog runs: it reports through its ExecContext.</summary>
	public interface IThreadController {
		ExecContext ExecContext { get; set; }
		void Run();
	}

	/// <summary>
	/// Runs a controller on a background thread while showing its status and progress, with a
	/// Cancel button that stops it; it closes by itself when the job ends, showing what the job logged as errors.
	/// </summary>
	public class ThreadProgressDialog : Dialog {
		readonly Label mStatus = new Label { Location = new Point(12, 12), Size = new Size(360, 20), AutoEllipsis = true, Text = "Working..." };
		readonly Label mStatus2 = new Label { Location = new Point(12, 58), Size = new Size(360, 20), AutoEllipsis = true };
		readonly ProgressBar mProgress = new ProgressBar { Location = new Point(12, 36), Size = new Size(360, 12) };
		readonly ProgressBar mProgress2 = new ProgressBar { Location = new Point(12, 82), Size = new Size(360, 12) };
		readonly Button mCancel = new Button { Text = "Cancel", Location = new Point(297, 108), Size = new Size(75, 23), DialogResult = DialogResult.Cancel };

		public ThreadProgressDialog() {
			Text = "Working...";
			ClientSize = new Size(384, 143);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			Controls.AddRange(new Control[] { mStatus, mProgress, mStatus2, mProgress2, mCancel });
			CancelButton = mCancel;
			EnableBackgroundThread = true;
		}

		public IThreadController Controller { get; set; }

		readonly OutputTabControl mLog = new OutputTabControl();

		public override IOutputControl OutputControl {
			get { return mLog; }
		}

		/// <summary>True when the job failed with an error.</summary>
		public bool Aborted {
			get { return Failed; }
		}

		public override Control StatusBox {
			get { return mStatus; }
		}

		public override Control StatusBox2 {
			get { return mStatus2; }
		}

		public override ProgressBar ProgressBar {
			get { return mProgress; }
		}

		public override ProgressBar ProgressBar2 {
			get { return mProgress2; }
		}

		/// <summary>Runs the job in front of the owner; OK when it finished, else Cancel.</summary>
		public DialogResult Run(IWin32Window owner) {
			return ShowDialog(owner);
		}

		protected override void OnDoBackgroundThreadTask(EventArgs e) {
			Controller.ExecContext = ExecContext = new ExecContext(this);
			try {
				Controller.Run();
			} catch (Exception ex) when (!(ex is UserAbortedException)) {
				mError = ex.Message;
				throw;
			}
		}

		protected override void OnBackgroundThreadFinished(EventArgs e) {
			if (Failed && !UserAborted)
				UA.ReportException(ErrorMessage);
			else if (!UserAborted && mLog.ErrorPage.EntryCount > 0)
				UA.ReportWarning(string.Join("\n", mLog.ErrorPage.Entries), Text);
			DialogResult = Failed || UserAborted ? DialogResult.Cancel : DialogResult.OK;
		}

		string mError;

		string ErrorMessage {
			get { return string.Format("{0} failed.\n\n{1}", Text, mError); }
		}
	}
}
