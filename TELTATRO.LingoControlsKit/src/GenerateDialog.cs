/*
 * A progress dialog that builds a new Lingo project on a background thread and reports each stage
 * in its status labels, progress bars and output tabs. Do runs on the worker thread. It copies the
 * source files into a Source folder and segments the copies. It then copies the results into a
 * Target folder, generates XLIFF for the remaining files and writes the project XML. After that it
 * creates the LingoProject, scans tags and builds the index and concept caches, and may apply a
 * translation memory. When the thread ends, the Cancel button becomes a close button, and the
 * dialog closes by itself unless errors were logged. Save Log can then write the output tabs to a
 * log file in the project's log folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoProjectKit;
using TELTATRO.XliffKit;
using TELTATRO.XmlKit;

namespace TELTATRO.LingoControlsKit
{
	public class GenerateDialog : Dialog
	{
		#region Fields

		private IContainer components;
		private ProgressBar mProgressBar;
		private ProgressBar mProgressBar2;
		private Label mStatus;
		private Label mStatus2;
		private Button mFinish;
		private OutputTabControl mOutput;
		private Button mSave;

		#endregion

		#region Constructors

		/// <summary>
		/// Required for Dialog.ActivateDialog().
		/// </summary>
		protected GenerateDialog()
			: this(string.Empty, string.Empty, null, string.Empty, string.Empty)
		{
		}


		/// <summary>
		/// Chains to the full constructor with an empty Office XML path, so CreateProjectMain skips
		/// the step that moves an Office file.
		/// </summary>
		public GenerateDialog(string srcLang, string tgtLang, UrlList srcFiles, string folder, string name)
			: this(srcLang, tgtLang, srcFiles, folder, name, string.Empty)
		{
		}


		public GenerateDialog(string srcLang, string tgtLang, UrlList srcFiles, string folder, string name, string wordmlfile)
		{
			InitializeComponent();

			SourceLanguage = srcLang;
			TargetLanguage = tgtLang;
			SourceFiles = srcFiles;
			Folder = folder;
			ProjectName = name;
			OfficeMLFile = wordmlfile;

			// With the background thread enabled, the base dialog calls OnDoBackgroundThreadTask,
			// and so Do, instead of running the work on the UI thread.
			EnableBackgroundThread = true;
		}

		#endregion
		
		#region Overrides of Form

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		#endregion
		
		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mProgressBar = new System.Windows.Forms.ProgressBar();
			this.mProgressBar2 = new System.Windows.Forms.ProgressBar();
			this.mStatus = new System.Windows.Forms.Label();
			this.mStatus2 = new System.Windows.Forms.Label();
			this.mFinish = new System.Windows.Forms.Button();
			this.mOutput = new TELTATRO.AppKit.OutputTabControl();
			this.mSave = new System.Windows.Forms.Button();
			this.SuspendLayout();
			//
			// mProgressBar
			//
			this.mProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.mProgressBar.Location = new System.Drawing.Point(178, 13);
			this.mProgressBar.Name = "mProgressBar";
			this.mProgressBar.Size = new System.Drawing.Size(236, 10);
			this.mProgressBar.TabIndex = 1;
			//
			// mProgressBar2
			//
			this.mProgressBar2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.mProgressBar2.Location = new System.Drawing.Point(178, 48);
			this.mProgressBar2.Name = "mProgressBar2";
			this.mProgressBar2.Size = new System.Drawing.Size(236, 10);
			this.mProgressBar2.TabIndex = 3;
			//
			// mStatus
			//
			this.mStatus.AutoEllipsis = true;
			this.mStatus.Location = new System.Drawing.Point(12, 12);
			this.mStatus.Name = "mStatus";
			this.mStatus.Size = new System.Drawing.Size(160, 24);
			this.mStatus.TabIndex = 0;
			this.mStatus.Text = "Copying...";
			//
			// mStatus2
			//
			this.mStatus2.AutoEllipsis = true;
			this.mStatus2.Location = new System.Drawing.Point(13, 48);
			this.mStatus2.Name = "mStatus2";
			this.mStatus2.Size = new System.Drawing.Size(159, 30);
			this.mStatus2.TabIndex = 2;
			this.mStatus2.Text = "...";
			//
			// mFinish
			//
			this.mFinish.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mFinish.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.mFinish.Location = new System.Drawing.Point(293, 324);
			this.mFinish.Name = "mFinish";
			this.mFinish.Size = new System.Drawing.Size(121, 23);
			this.mFinish.TabIndex = 6;
			this.mFinish.Text = "Cancel";
			this.mFinish.UseVisualStyleBackColor = true;
			//
			// mOutput
			//
			this.mOutput.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.mOutput.Location = new System.Drawing.Point(12, 93);
			this.mOutput.Name = "mOutput";
			this.mOutput.SelectedIndex = 0;
			this.mOutput.Size = new System.Drawing.Size(402, 225);
			this.mOutput.TabIndex = 4;
			//
			// mSave
			//
			this.mSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.mSave.Enabled = false;
			this.mSave.Location = new System.Drawing.Point(12, 324);
			this.mSave.Name = "mSave";
			this.mSave.Size = new System.Drawing.Size(119, 23);
			this.mSave.TabIndex = 5;
			this.mSave.Text = "Save Log";
			this.mSave.UseVisualStyleBackColor = true;
			//
			// GenerateDialog
			//
            this.AcceptButton = this.mFinish;
			this.CancelButton = this.mFinish;
			this.ClientSize = new System.Drawing.Size(426, 359);
			this.Controls.Add(this.mSave);
			this.Controls.Add(this.mFinish);
			this.Controls.Add(this.mOutput);
			this.Controls.Add(this.mStatus2);
			this.Controls.Add(this.mStatus);
			this.Controls.Add(this.mProgressBar2);
			this.Controls.Add(this.mProgressBar);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(434, 268);
			this.Name = "GenerateDialog";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.Text = "Processing...";
			this.ResumeLayout(false);

		}
		#endregion
		
		#region Properties

		/// <summary>
		/// Each read builds a new name of the form "ReportTitle yyyyMMdd HHmmss.ext" from the
		/// current UTC time in the project's log folder, so two reads a second apart can give
		/// different files.
		/// </summary>
		protected virtual IUrl LogLocation
		{
			get
			{
				DateTime dtnow = DateTime.UtcNow;
				
				return new Url(Project.LogFolder,
					String.Format("{0} {1}.{2}", 
						ReportTitle, 
						dtnow.ToString("yyyyMMdd HHmmss", DateTimeFormatInfo.InvariantInfo), 
						TELTATRO.AppKit.LogFile.Extension));
			}
		}

		public override IOutputControl OutputControl
		{
			get
			{
				return mOutput;
			}
		}

		public override Control StatusBox
		{
			[DebuggerStepThrough]
			get
			{
				return mStatus;
			}
		}

		public override Control StatusBox2
		{
			[DebuggerStepThrough]
			get
			{
				return mStatus2;
			}
		}

		public override ProgressBar ProgressBar
		{
			[DebuggerStepThrough]
			get
			{
				return mProgressBar;
			}
		}

		public override ProgressBar ProgressBar2
		{
			[DebuggerStepThrough]
			get
			{
				return mProgressBar2;
			}
		}

		/// <summary>
		/// Returning null here and in CopyStatus2MessagesToLog appears to leave status text out of
		/// the log, since the status labels only show progress.
		/// </summary>
		public override String CopyStatusMessagesToLog
		{
			[DebuggerStepThrough]
			get
			{
				return null;
			}
		}

		public override String CopyStatus2MessagesToLog
		{
			[DebuggerStepThrough]
			get
			{
				return null;
			}
		}

		public ITranslationMemoryController TranslationMemory { get; set; }
		
		/// <summary>
		/// The resulting project.
		/// </summary>
		public LingoProject Project { get; protected set; }
		
		public IUrl NewProjectUrl { get; protected set; }

		public IEnumerable<KeyValuePair<IUrl, Int32>> FilesWithCounts { get; protected set; }

		public IDictionary<IUrl, StringList> FilesWithTags { get; protected set; }

		/// <summary>
		/// Copier that takes care of the source files.
		/// </summary>
		CopyProjectController SourceCopier { get; set; }
		
		/// <summary>
		/// Copier that takes care of the target files.
		/// </summary>
		CopyProjectController TargetCopier { get; set; }

		/// <summary>
		/// Source language for the conversion.
		/// </summary>
		protected string SourceLanguage { get; set; }

		/// <summary>
		/// Target language for the conversion.
		/// </summary>
		protected string TargetLanguage { get; set; }

		/// <summary>
		/// Files to copy.
		/// </summary>
		protected UrlList SourceFiles { get; set; }

		/// <summary>
		/// The location of the new project.
		/// </summary>
		protected string Folder { get; set; }

		/// <summary>
		/// Name of the new project.
		/// </summary>
		protected string ProjectName { get; set; }

		/// <summary>
		/// If users want to open a WordML file, this contains it.
		/// </summary>
		protected string OfficeMLFile { get; set; }

		protected virtual Boolean DoesSegmenting
		{
			get
			{
				return true;
			}
		}
		
		protected virtual String ReportTitle
		{
			get
			{
				return "Project Creation";
			}
		}
		
		protected virtual String LogDescription
		{
			get
			{
				// Both the copier and the project are needed for the detailed text, so a run that
				// stopped before the project was created gets the short description.
				if (SourceCopier == null || Project == null)
				{
					return "Started Lingo project";
				}
				
				return String.Format("Started Lingo project to translate {0} from {1} into {2}",
					SourceCopier.OriginalFiles, 
					XmlLanguageManager.Shared.GetName(Project.SourceLanguage),
					XmlLanguageManager.Shared.GetName(Project.Language));
			}
		}
		
		#endregion

		#region Events
		
		/// <summary>
		/// Log file does not really open, we use the "Save Log" pseudobutton for this:
		/// </summary>
		protected override Boolean OnControlClicked(Control c)
		{
			if (c == mSave)
			{
				SaveLog();
				
				return true;
			}
			
			return base.OnControlClicked(c);
		}
		
		/// <summary>
		/// Writes the output tabs into a new log file, dated in local time, and saves it to a path
		/// from LogLocation. It reports the file name and then disables the button, so one run's
		/// log is saved once from this dialog.
		/// </summary>
		protected virtual void SaveLog()
		{
			DateTime dtnow = DateTime.UtcNow;
			AppKit.LogFile log = new AppKit.LogFile();
			
			// convert back to local time
			log.Date = dtnow.ToLocalTime();
			log.Description = LogDescription;
			
			this.mOutput.WriteToFile(log);
			// LogLocation is read once, so the message names the file that was saved.
			IUrl logLocation = LogLocation;
			log.Save(logLocation);
			
			// Report log file save via message popup:
			UA.ConfirmOK(String.Format("Log file saved to subfolder in project:\n\n{0}", logLocation.Name));
			
			mSave.Enabled = false;
		}

		protected override void OnDialogActivated(EventArgs e)
		{
			base.OnDialogActivated(e);
		}

		protected override void OnDialogInit(EventArgs e)
		{
			base.OnDialogInit(e);

			// Clears the "..." placeholder that the designer puts in the second status label.
			this.SetStatus2("");
		}

		protected override void OnDoBackgroundThreadTask(EventArgs e)
		{
			Do();
		}

		protected override void OnDialogVisible(EventArgs e)
		{
			base.OnDialogVisible(e);
		}

		protected override void OnBackgroundThreadFinished(EventArgs e)
		{
			// The work is over, so the Cancel button now closes the dialog, and Enter or that
			// button returns OK instead of Cancel.
			this.MakeCancelButtonCloseButton();

			this.AcceptButton = this.CancelButton;
			this.AcceptButton.DialogResult = DialogResult.OK;

			// Saving a log needs Project.LogFolder, so the button stays disabled when the run
			// ended before the project was created.
			this.mSave.Enabled = (Project != null);
			
			// With no error entries, the dialog closes itself: OK on success, Abort if the user
			// cancelled or CreateProjectMain gave up for lack of translatable files. With errors,
			// it stays open so they can be read, unless the run was aborted.
			if (this.mOutput.ErrorPage.EntryCount == 0)
			{
				// if we don't have any messages at all, close dialog after finishing
				
				DialogResult result = DialogResult.OK;
				
				if (UserAborted)
				{
					result = DialogResult.Abort;
				}
				
				CloseDialog(result);
			}
			else
			{
				if (UserAborted)
				{
					this.CloseDialog(DialogResult.Abort);
				}
			}
		}

		protected override void OnSelectedIndexChanged(Control c)
		{
			base.OnSelectedIndexChanged(c);
		}

		protected override void OnUpdateUI(Control c)
		{
			base.OnUpdateUI(c);
		}

		protected override void OnValidateInput(CancelEventArgs e)
		{
			base.OnValidateInput(e);
		}

		#endregion

		#region Functions

		/// <summary>
		/// Thread function that does the real work.
		/// </summary>
		public virtual void Do()
		{
			// A fresh ExecContext is made on the worker thread for each run, and every controller
			// below shares it for logging, status and abort checks.
			ExecContext = new ExecContext(this);
			
			// Passes the first source file with an Office document extension, or null if there is
			// none, and stops before any copying if LackingOffice reports true.
			if (this.LackingOffice(this.SourceFiles.FirstOrDefault(u => u.HasExtensionIn(LingoProject.OfficeDocumentExtensionList))))
			{
				return;
			}
			
			CreateProjectMain();
		}

		protected virtual void SetupIndexAndConceptMaps(IEnumerable<Url> sourceFiles)
		{
			// Projects that don't support keywords skip the caches and also skip the clean-up in
			// the finally block.
			if (!Project.SupportsKeywords)
			{
				return;
			}
			
			// fill the concept and index maps into the project: 
			try
			{
				// Each source file is cached twice, once for index keywords and once for concepts.
				foreach (Url xf in sourceFiles)
				{
					// Checking for abort inside the loop throws an exception. The catch below lets
					// the cancellation through, so the run stops, and the finally block still runs
					// the clean-up.
					ExecContext.ThrowOnAborted();
					
					ExecContext.SetStatus2("Caching Index Keywords...");
					Project.UpdateIndexCache(xf);
					
					ExecContext.SetStatus2("Caching Concepts...");
					Project.UpdateAlinkCache(xf);
				}
			}
			catch (Exception e) when (!(e is UserAbortedException))
			{
				string emsg = String.Format("Failed to create index and concept maps. Index and Concept keywords can not be translated for this project.\n\n{0}", e.Message);
				
				if (e.InnerException != null)
				{
					emsg += "\n\n" + e.InnerException.Message;
				}
				
				UA.ReportException(emsg);
				ExecContext.LogException(emsg);
			}
			finally
			{
				// Walk through the source folder and remove any xliff files that ended up there.
				FileSystem fs = new FileSystem();

				// Matches internal XLIFF files, and skeleton files whose sibling with the XLIFF
				// extension is an internal XLIFF, so other .xlf or .skl files in the Source folder
				// are kept.
				fs.Evaluator = u => u.IsInternalXliff() || (u.HasExtensionIn(XliffFile.SkeletonExtension) && u.ToExtension(XliffFile.Extension).IsInternalXliff());

				UrlList tobedeleted = fs.CollectFiles(Project.SourceFolder, "*.xlf;*.skl", FileTreeOperation.SkipHidden);
				foreach (Url del in tobedeleted)
				{
					fs.DeleteFile(del);
				}

			}
		}
		
		private IUrl InitCopyControllers()
		{
			// An empty list throws here before any folder names are built.
			if (SourceFiles.Count == 0)
			{
				throw new ApplicationException("No source files to translate, can't generate a Lingo project");
			}
			
			IUrl firstSourceFile = null;
			
			// The project lives in a folder named after ProjectName with
			// LingoProject.FolderExtension added if it is missing. Source and Target subfolders
			// are made inside it, and the project file has the same name with
			// LingoProject.Extension.
			IUrl base_url = new Url(Folder).AddFolder(ProjectName);
			
			if (!base_url.HasExtensionIn(LingoProject.FolderExtension))
			{
				base_url = base_url.AddExtension(LingoProject.FolderExtension);
			}
			
			IUrl newSourceFolder = base_url.AddFolder("Source");
			IUrl newTargetFolder = base_url.AddFolder("Target");
			
			NewProjectUrl = base_url.AddFileEscaped(ProjectName);
			if (!NewProjectUrl.HasExtensionIn(LingoProject.Extension))
			{
				NewProjectUrl = NewProjectUrl.AddExtension(LingoProject.Extension);
			}
			
			firstSourceFile = SourceFiles[0];
			
			// The source copier mirrors the files from the first source file's folder into Source.
			// The target copier then takes the source copier's output list and mirrors it from
			// Source into Target in the target language.
			SourceCopier = new CopyProjectController(firstSourceFile.ToFolder(), SourceFiles, newSourceFolder, this.SourceLanguage);
			TargetCopier = new CopyProjectController(newSourceFolder, SourceCopier.TargetFiles, newTargetFolder, this.TargetLanguage);
			
			return firstSourceFile;
		}

		protected void CreateProjectMain()
		{
			// Seven stages are planned, and the seven IncProgress(1) calls below fill the bar.
			SetProgress(0, 7);

			IUrl firstSourceFile = InitCopyControllers();
			
			FilesWithCounts = new Dictionary<IUrl, Int32>();
			FilesWithTags = new Dictionary<IUrl, StringList>();

            IUrl office_ml_url = String.IsNullOrEmpty(this.OfficeMLFile) ? null : new Url(this.OfficeMLFile);

			IncProgress(1);

			ExecContext.LogStandard("Creating copy of source project...");
			ExecContext.SetStatus("Copying source files...");

			SourceCopier.ExecContext = ExecContext;
			SourceCopier.Copy();

			// If an Office XML file was given, move it next to the copied source as an .xml file.
			if (office_ml_url != null)
			{
				// The Office XML file is moved, not copied, to the copied source folder under the
				// first source file's name with "xml" appended.
				IUrl target = SourceCopier.TargetFolder.AddFileEscaped(firstSourceFile.Name);
				target = target.AddExtension("xml");
				FileSystem.Shared.MoveFile(office_ml_url, target);
			}

			// Foreach XML exception, we log an error.

			foreach (KeyValuePair<IUrl, XmlException> badXml in SourceCopier.BadXmlFiles)
			{
				ExecContext.ThrowOnAborted();
				
				LogEntry le = new LogEntry();
				le.Subsystem = "Project Copier";
				if (String.IsNullOrEmpty(badXml.Value.Message))
				{
					le.Message = badXml.Value.Message;
				}
				else
				{
					le.Message = String.Format("The XML markup in this file is invalid and may only be translated in the internal text editor. Error: {0}", badXml.Value.Message);
				}
				le.LineIndex = badXml.Value.LineNumber;
				le.CharIndex = badXml.Value.LinePosition;
				le.File = badXml.Key.ToFileSystemPath();

				ExecContext.LogException(le);
			}

			// If nothing could be copied, setting UserAborted makes OnBackgroundThreadFinished
			// close the dialog with Abort.
			if (SourceCopier.CopiedFiles.Count() == 0)
			{
				UA.ReportException("There were no files that Lingo can translate. Aborting project creation.");
				
				UserAborted = true;
				return;
			}

			IncProgress(1);

			// Get rid of invalid XML errors now for the next stage.

			Dictionary<IUrl, XmlException> copiedBadXmlFiles = new Dictionary<IUrl, XmlException>();

			// Holds a semicolon-separated list of file patterns that the XLIFF generator is told
			// to leave out. It collects the segmenter's filter list and "*.props".
			StringList removals = new StringList(';');

			if (DoesSegmenting)
			{
				ExecContext.LogStandard("Segmenting the copied project...");

				List<IUrl> badFiles = new List<IUrl>();
				foreach (IUrl url in SourceCopier.BadXmlFiles.Keys)
				{
					// Bad XML files were recorded under their original paths, so each is remapped
					// to its copy in Source. The segmenter can then be handed them, and the target
					// copier gets the same map.
					IUrl newurl = url.ToReplacedPrefix(SourceCopier.OriginalFolder, SourceCopier.TargetFolder);
					badFiles.Add(newurl);
					copiedBadXmlFiles[newurl] = SourceCopier.BadXmlFiles[url];
				}

				ProjectSegmenterController segmenter = new ProjectSegmenterController(SourceCopier.TargetFolder, SourceLanguage, badFiles);
				segmenter.ExecContext = ExecContext;

				segmenter.Segment();

				if (segmenter.SegmentedFiles.Count > 0)
				{
					// Enumerable.Union is deferred, so from here FilesWithCounts is a query over
					// the earlier dictionary and the added pairs rather than a dictionary.
					FilesWithCounts = FilesWithCounts.Union(segmenter.SegmentedFiles);

					if (ProjectSegmenterController.FilterList != null)
					{
						removals.AddRange(ProjectSegmenterController.FilterList);
					}
				}
			}
			IncProgress(1);

			ExecContext.LogStandard("Creating the new project...");
			ExecContext.SetStatus("Creating target files...");

			TargetCopier.BadXmlFiles = copiedBadXmlFiles;

			TargetCopier.ExecContext = ExecContext;
			TargetCopier.Copy();

			IncProgress(1);

			// Files that are not processed by the segmenter get their XLIFF generated here.

			ExecContext.LogStandard("Generating the XLIFF files for non-topic files...");

			removals.AddUnique("*.props");
			
			XliffGeneratorController xlif = new XliffGeneratorController(TargetCopier.TargetFolder, SourceLanguage, TargetLanguage, removals.ToString());
			xlif.ExecContext = ExecContext;
			xlif.Generate();

			// Each generated XLIFF is counted under its original file when that file exists,
			// otherwise under its source URL.
			IEnumerable<KeyValuePair<IUrl, Int32>> xliffCounts = 
					from xlf in xlif.GeneratedXliffs
					select new { xlf, o = (xlf.Original.DoesFileExist() ? xlf.Original : xlf.SourceUrl) } into a
					select new KeyValuePair<IUrl, Int32>(a.o, a.xlf.Count);
			
			FilesWithCounts = FilesWithCounts.Union(xliffCounts);
			
			IncProgress(1);
			
			// Add the copied images that have no property file, with a count of zero.
			IEnumerable<KeyValuePair<IUrl, Int32>> imageCounts = 
						from u in TargetCopier.CopiedFiles.Where(u => (u.HasExtensionIn(LingoProject.ImageExtensionList) && !u.AddExtension(FileSystem.PropertyFileExtension).DoesFileExist()))
						select new { o = u, t = u.ToReplacedPrefix(TargetCopier.OriginalFolder, TargetCopier.TargetFolder) } into a
						select new KeyValuePair<IUrl, Int32>(a.t, 0);
			
			// Copied images without a property file join with a count of zero. This union compares
			// entries by key alone, while the earlier unions compare key and value together.
			FilesWithCounts = FilesWithCounts.Union(imageCounts,
                            (a, b) => a.Key.Equals(b.Key));

			ExecContext.LogStandard("Configuring project...");
			ExecContext.SetStatus("Configuring Project Settings...");

			XmlDocument doc = new XmlDocument();
			
			doc.InnerXml = "<LingoProject/>";
			
			// These will always match
			XmlNodeWrapper.SetAttribute(doc.DocumentElement, "xml:lang", TargetLanguage);
			XmlNodeWrapper.SetAttribute(doc.DocumentElement, "SourceLanguage", SourceLanguage);
			XmlNodeWrapper.SetAttribute(doc.DocumentElement, "FileFormatVersion", LingoProject.CurrentFileFormatVersion);

			// Source and target lists are paired by position. If the target list runs out first,
			// the remaining ProjectFile nodes get no Target attribute.
			var ttenum = TargetCopier.TargetFiles.GetEnumerator();
			
			foreach (Url su in SourceCopier.TargetFiles)
			{
				ExecContext.ThrowOnAborted();
				
				IUrl tu = null;
				
				if (ttenum.MoveNext())
				{
					tu = ttenum.Current;
				}
				
				XmlNode node = doc.DocumentElement.AddChild("ProjectFile");
				node.SetAttribute("Source", NewProjectUrl.ToFolder(), su);
				if (tu != null)
				{
					node.SetAttribute("Target", NewProjectUrl.ToFolder(), tu);
				}
			}
			// The project XML must be on disk before LingoProject.Create opens NewProjectUrl
			// below.
			doc.Save(NewProjectUrl);

			IncProgress(1);

			// now create project and add files
			
			FileTagScannerController tagger = new FileTagScannerController(
				from kvp in this.FilesWithCounts
				select kvp.Key);
			
			tagger.ExecContext = ExecContext;
			tagger.Scan();
			
			FilesWithTags = tagger.TaggedFiles;
			
			ExecContext.LogStandard("Calculating keywords and concepts...");
			ExecContext.SetStatus("Index and Concept maps...");
			
			Project = LingoProject.Create(NewProjectUrl);
			Project.SetBasisInformation(this.SourceFiles);
			
			Project.AddFiles(SourceCopier.OriginalFolder, this.FilesWithCounts, this.FilesWithTags);
			
			// Needs Project to be set, because it checks SupportsKeywords and clears XLIFF files
			// out of Project.SourceFolder.
			this.SetupIndexAndConceptMaps(SourceCopier.TargetFiles);
			
			// The caches built just above may produce index and concept maps, and each one found
			// is registered with its entry count.
			if (Project.IndexMap != null)
			{
				// add the Index Map since it is not in the file map from the controller:
				Project.AddFiles(SourceCopier.OriginalFolder, new [] { new KeyValuePair<IUrl, Int32>(Project.IndexMapUrl, Project.IndexMap.Count) }, null);
			}
			
			if (Project.ConceptMap != null)
			{
				// add the Concept Map since it is not in the file map from the controller:
    			Project.AddFiles(SourceCopier.OriginalFolder, new [] { new KeyValuePair<IUrl, Int32>(Project.ConceptMapUrl, Project.ConceptMap.Count) }, null);
			}
			
			IncProgress(1);
			
			// The translation memory is applied only when a controller with a connection URL was
			// assigned before the dialog ran.
			if (TranslationMemory != null && TranslationMemory.ConnectionUrl != null)
			{
				ExecContext.LogStandard("Applying translation memory from {0}...", TranslationMemory.DatabaseName);
				ExecContext.SetStatus("Applying TM...");

				ProjectSuggestionController suggester = new ProjectSuggestionController(Project, TranslationMemory, 100);
				suggester.ExecContext = ExecContext;
				suggester.Process();
			}

			ExecContext.SetStatus("Done.");
			ExecContext.LogStandard("Finished.");
			
			// TargetCopier.BadXmlFiles was filled with the remapped map, so this warning appears
			// whenever the source copy found malformed XML.
			if (TargetCopier.BadXmlFiles.Count > 0)
			{
				UA.Message = "Found malformed XML file(s) in the source project.\nTranslation might only be possible through the internal text editor.";
				UA.ReportException();
			}
		}
		#endregion
	}
}
