/*
 * A progress dialog that applies a translation memory to a whole project. Do builds a
 * ProjectSuggestionController from the project, the translation memory and Threshold, then runs it
 * and logs the result. When the background thread finishes, the dialog confirms the replaced
 * segment and word counts, but only if the run did not fail and ShowConfirmation is set. Report
 * turns the controller's XML report into a temporary HTML file when it is first read and returns
 * the same file after that.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.CoreKit;
using TELTATRO.LingoProjectKit;
using TELTATRO.AppKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.XmlKit;


namespace TELTATRO.LingoControlsKit
{
	public class SuggestProjectProgressDialog : GenerateDialog
	{
		/// <summary>
		/// The URL is cached by Report, so the XHTML file is written only on the first read after
		/// Do has run.
		/// </summary>
		private IUrl mReportUrl;

		public int Threshold { get; set; }

		public bool ShowConfirmation { get; set; }

		public string ResultSummary
		{
			get
			{
				// Controller is set only in Do, so the summary is empty until the work has run.
				if (Controller == null)
					return string.Empty;

				return string.Format("Applied {0} segments with {1} words from the translation memory",
					Controller.ReplacedSegmentCount,
					Controller.ReplacedWordCount);
			}
		}

		public IUrl Report
		{
			get
			{
				if (Controller == null)
					return null;

				// A cached file is reused even if the report would now produce different content.
				if (mReportUrl != null)
					return mReportUrl;

				XmlDocument doc = Controller.Report;
				mReportUrl = Url.GenerateTemporary("html");
				XmlDocumentWrapper.SaveAsXhtml(doc, mReportUrl);

				return mReportUrl;
			}
		}

		protected ProjectSuggestionController Controller { get; set; }

		protected override string ReportTitle
		{
			get { return "Leverage TM"; }
		}

		protected override string LogDescription
		{
			get
			{
				if (TranslationMemory == null)
					return "Applied translation memory to the project";

				return string.Format("Applied the {0} translation memory to the project",
					TranslationMemory.ConnectionUrl.ToString());
			}
		}

		public SuggestProjectProgressDialog(LingoProject p)
		{
			this.Project = p;
			// Confirmation is on by default, and callers clear it to skip the message box.
			this.ShowConfirmation = true;
		}

		protected override void OnBackgroundThreadFinished(EventArgs e)
		{
			base.OnBackgroundThreadFinished(e);

			// The summary appears only on success and only when a controller was created.
			if (!Failed && Controller != null)
			{
				if (ShowConfirmation)
				{
					UA.ConfirmOK(ResultSummary);
				}
			}
		}

		protected override bool OnControlClicked(Control c)
		{
			return base.OnControlClicked(c);
		}

		protected override void OnDialogInit(EventArgs e)
		{
			base.OnDialogInit(e);
		}

		protected override void OnDialogVisible(EventArgs e)
		{
			base.OnDialogVisible(e);
		}

		protected override void OnUpdateUI(Control c)
		{
			base.OnUpdateUI(c);
		}

		public override void Do()
		{
			// A fresh controller is made on each run, and a Threshold that was never set passes 0.
			Controller = new ProjectSuggestionController(Project, TranslationMemory, Threshold);
			Controller.ExecContext = ExecContext;
			Controller.Process();

			ExecContext.SetStatus("Done.");

			ExecContext.LogStandard("Applied translation memory {0} to the whole project.", TranslationMemory.ConnectionUrl);
		}
	}
}
