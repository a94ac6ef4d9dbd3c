/*
 * Writes review copies once, the first time the wizard shows this page. It takes the checked
 * files, folder and extension from the SelectOutputFilesDialogPage among the wizard's pages, gives
 * them to a ReviewCopyController, runs it and lists the copies it wrote. WrittenFiles is both the
 * result and the run-once flag. StatusBox2 and ProgressBar2 give the base Dialog the second label
 * and the progress bar.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoProjectKit;

namespace TELTATRO.LingoControlsKit
{
	/// <summary>
	/// Last page of Save for Review: writes the review copies chosen on the files page when it is
	/// shown, and lists them. Word copies need the office suite, which is checked for first.
	/// </summary>
	public class GenerateOutputDialogPage : Dialog
	{
		protected LingoProject Project { get; set; }

		public GenerateOutputDialogPage(LingoProject project)
		{
			Project = project;
			InitializeComponent();
		}

		/// <summary>The review copies written; null until the page has run.</summary>
		public UrlList WrittenFiles { get; private set; }

		protected override void OnDialogActivated(EventArgs e)
		{
			base.OnDialogActivated(e);
			// With no wizard or no files page, nothing is written and WrittenFiles stays null.
			SelectOutputFilesDialogPage files = WizardDialog == null ? null : WizardDialog.Pages.OfType<SelectOutputFilesDialogPage>().FirstOrDefault();
			// The wizard activates a page more than once; the copies are written the first time.
			if (files == null || WrittenFiles != null)
				return;
			// Set before any work, so a later activation returns early even when the office check
			// below stops the run.
			WrittenFiles = new UrlList();
			var controller = new ReviewCopyController(Project, files.SelectedFiles, files.OutputFolder);
			// Only non-PDF copies need the check, made on the output path of the first file. The
			// files page cancels validation when no file is checked, so at least one is expected.
			if (files.OutputExtension != ReviewCopyController.PdfExtension && this.LackingOffice(controller.OutputUrlFor(controller.Files[0], files.OutputExtension)))
			{
				mStatus.Text = "No review copies were saved.";
				return;
			}
			// The page and the controller share one ExecContext.
			controller.ExecContext = ExecContext = new ExecContext(this);
			mStatus.Text = "Saving review copies...";
			try
			{
				// Only IO, access and XML errors are caught and reported; any other exception
				// leaves this method.
				controller.Process();
			}
			catch (Exception ex) when (ex is System.IO.IOException || ex is UnauthorizedAccessException || ex is System.Xml.XmlException)
			{
				UA.ReportException(string.Format("Unable to save the review copies.\n\n{0}", ex.Message));
			}
			// Read after the try, so copies written before a reported failure are still listed and
			// counted.
			WrittenFiles = controller.WrittenFiles;
			foreach (IUrl url in WrittenFiles)
				mOutput.Items.Add(url.ToUIString());
			mStatus.Text = string.Format("{0} review copies were saved to {1}.", WrittenFiles.Count, files.OutputFolder.ToUIString());
		}

		public override Control StatusBox2
		{
			get { return mStatus2; }
		}

		public override ProgressBar ProgressBar2
		{
			get { return mProgress; }
		}

		#region Windows Form Designer generated code

		private Label mStatus;
		private Label mStatus2;
		private ProgressBar mProgress;
		private ListBox mOutput;

		void InitializeComponent()
		{
			this.mStatus = new Label();
			this.mStatus2 = new Label();
			this.mProgress = new ProgressBar();
			this.mOutput = new ListBox();
			this.SuspendLayout();
			this.mStatus.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.mStatus.AutoEllipsis = true;
			this.mStatus.Location = new Point(8, 8);
			this.mStatus.Size = new Size(560, 20);
			this.mStatus.Name = "mStatus";
			this.mStatus2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.mStatus2.AutoEllipsis = true;
			this.mStatus2.Location = new Point(8, 30);
			this.mStatus2.Size = new Size(560, 20);
			this.mProgress.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.mProgress.Location = new Point(8, 52);
			this.mProgress.Size = new Size(560, 12);
			this.mOutput.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.mOutput.Location = new Point(8, 72);
			this.mOutput.Name = "mOutput";
			this.mOutput.Size = new Size(560, 180);
			this.ClientSize = new Size(576, 260);
			this.Controls.AddRange(new Control[] { this.mStatus, this.mStatus2, this.mProgress, this.mOutput });
			this.Name = "GenerateOutputDialogPage";
			this.ResumeLayout(false);
		}

		#endregion
	}
}
