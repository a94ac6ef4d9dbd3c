/*
 * Lists the project's files as check boxes, together with a kind box (PDF or docx) and an output
 * folder. The last page reads the choice through SelectedFiles, OutputExtension and OutputFolder.
 * mUrls runs parallel to the list items, so every index lookup depends on both being filled once,
 * in the same order. OK is enabled only while some file is checked and the folder box is not
 * empty. Validation repeats these checks with messages and also needs an absolute path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoProjectKit;

namespace TELTATRO.LingoControlsKit
{
	/// <summary>
	/// First page of Save for Review: the project files to save (all checked, or those the wizard was
	/// given), the kind of review copy (PDF or Word) and the folder it goes to.
	/// </summary>
	public class SelectOutputFilesDialogPage : Dialog
	{
		public const string WordExtension = "docx";

		protected LingoProject Project { get; set; }
		/// <summary>
		/// Index i here is item i of mFiles; both are filled only in the constructor.
		/// </summary>
		List<IUrl> mUrls;

		public SelectOutputFilesDialogPage(LingoProject project)
		{
			Project = project;
			InitializeComponent();
			mUrls = project.CollectFiles().ToList();
			foreach (IUrl url in mUrls)
				mFiles.Items.Add(project.GetDisplayName(url), true);
			// Index 0 is PDF, the default kind.
			mKind.SelectedIndex = 0;
			// The default folder is Review under the project's BaseUrl.
			mFolder.Text = project.BaseUrl.AddFolder("Review").ToFileSystemPath();
		}

		/// <summary>Checks only these files (the ones chosen in the File List).</summary>
		public void CheckOnly(IEnumerable<IUrl> files)
		{
			// Files not in the project are ignored; files is enumerated once per item, so pass a
			// list rather than a lazy query.
			for (int i = 0; i < mUrls.Count; i++)
				mFiles.SetItemChecked(i, files.Contains(mUrls[i]));
		}

		public IEnumerable<IUrl> SelectedFiles
		{
			// Copied with ToList, so later check changes do not alter what a caller holds.
			get { return mFiles.CheckedIndices.Cast<int>().Select(i => mUrls[i]).ToList(); }
		}

		/// <summary>The extension of the review copies: pdf, or docx for Word.</summary>
		public string OutputExtension
		{
			// Any index other than 1 gives PDF.
			get { return mKind.SelectedIndex == 1 ? WordExtension : ReviewCopyController.PdfExtension; }
		}

		public IUrl OutputFolder
		{
			get { return new Url(GetControlString(mFolder)); }
		}

		protected override bool OnControlClicked(Control c)
		{
			if (c == mBrowse)
			{
				IUrl folder = SelectFolder(this, "Select a folder for the review copies");
				if (folder != null)
					SetControl(mFolder, folder.ToFileSystemPath());
				return true;
			}
			return base.OnControlClicked(c);
		}

		protected override void OnUpdateUI(Control c)
		{
			// The ItemCheck handler posts UpdateUI with BeginInvoke, because ItemCheck fires
			// before CheckedIndices changes. By the time this runs, the count includes the new
			// check.
			EnableOkButton(mFiles.CheckedIndices.Count > 0 && GetControlString(mFolder).Length > 0);
			base.OnUpdateUI(c);
		}

		protected override void OnValidateInput(CancelEventArgs e)
		{
			if (mFiles.CheckedIndices.Count == 0)
			{
				UA.ReportException("Please check the files to save for review.");
				e.Cancel = true;
				return;
			}
			// The empty check runs first; the path check is skipped when the box is empty. Base
			// validation runs only when all checks pass.
			if (!ValidateNonEmpty(mFolder, "Output folder") || !ValidateAbsolutePath(mFolder, "Output folder", false))
			{
				e.Cancel = true;
				return;
			}
			base.OnValidateInput(e);
		}

		#region Windows Form Designer generated code

		private Label label1;
		private CheckedListBox mFiles;
		private Label label2;
		private ComboBox mKind;
		private Label label3;
		private TextBox mFolder;
		private Button mBrowse;

		void InitializeComponent()
		{
			this.label1 = new Label();
			this.mFiles = new CheckedListBox();
			this.label2 = new Label();
			this.mKind = new ComboBox();
			this.label3 = new Label();
			this.mFolder = new TextBox();
			this.mBrowse = new Button();
			this.SuspendLayout();
			this.label1.AutoSize = true;
			this.label1.Location = new Point(8, 8);
			this.label1.Text = "Files to save for review:";
			this.mFiles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.mFiles.CheckOnClick = true;
			this.mFiles.Location = new Point(8, 26);
			this.mFiles.Name = "mFiles";
			this.mFiles.Size = new Size(560, 160);
			this.mFiles.ItemCheck += (s, e) => { if (IsHandleCreated) BeginInvoke(new MethodInvoker(() => UpdateUI(mFiles))); };
			this.label2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.label2.AutoSize = true;
			this.label2.Location = new Point(8, 198);
			this.label2.Text = "Save as:";
			this.mKind.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.mKind.DropDownStyle = ComboBoxStyle.DropDownList;
			this.mKind.Items.AddRange(new object[] { "PDF document (*.pdf)", "Word document (*.docx)" });
			this.mKind.Location = new Point(90, 195);
			this.mKind.Name = "mKind";
			this.mKind.Size = new Size(220, 21);
			this.label3.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.label3.AutoSize = true;
			this.label3.Location = new Point(8, 230);
			this.label3.Text = "Save to folder:";
			this.mFolder.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.mFolder.Location = new Point(90, 227);
			this.mFolder.Name = "mFolder";
			this.mFolder.Size = new Size(380, 20);
			this.mBrowse.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.mBrowse.Location = new Point(478, 226);
			this.mBrowse.Name = "mBrowse";
			this.mBrowse.Size = new Size(90, 22);
			this.mBrowse.Text = "Browse...";
			this.ClientSize = new Size(576, 260);
			this.Controls.AddRange(new Control[] { this.label1, this.mFiles, this.label2, this.mKind, this.label3, this.mFolder, this.mBrowse });
			this.Name = "SelectOutputFilesDialogPage";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
