/*
 * Runs the align program's main window around one current AlignProject. It opens the alignments of
 * the project's file pairs as child editors and keeps a File Map pane that lists the pairs,
 * filtered by file type. A project comes in through OpenEditorForUrl, the command line at launch,
 * or the align-project command, which builds, segments and saves a new project before opening it.
 * OpenProject closes the previous project first, so if the user refuses to close it, the old
 * project stays current. OnCommand handles the align, File Map, type-filter and translation-memory
 * commands itself and passes the rest to the base editor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AlignFileEditorKit;
using TELTATRO.AlignMdiEditorApi;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoTranslationMemoryInterfaceKit;

namespace B3.AlignMdiEditorKit {
	/// <summary>
	/// Align's main window: align projects side by side, with the File Map and a Translate menu.
	/// </summary>
	public class AlignMdiEditor : TranslationMemoryMdiEditor {
		/// <summary>
		/// NewPaneView matches this name to create the File Map view, and the other members use it
		/// to find or close that pane.
		/// </summary>
		public const string FileMapPaneName = "FileMap";

		protected override void BuildMenus() {
			AddToMenu("&File", new FileAlignProjectCommand(), new FileOpenCommand(), new FileSaveCommand(), new FileCloseCommand(), null, new FileExitCommand());
			AddToMenu("&Edit", new EditUndoCommand(), new EditRedoCommand(), null,
				new EditAlignShiftUpCommand(), new EditAlignShiftDownCommand(), new EditAlignSwapCellsCommand(),
				new EditAddCellCommand(), new EditRemoveCellCommand(), new EditSplitSegmentCommand(), new EditJoinSegmentsCommand());
			AddToMenu("&View", new ViewOpenFileMapCommand());
			AddToMenu("&Tools", new ToolsUploadStringsCommand(), new ToolsUploadAllStringsCommand());
			AddSubmenu(new MenuTranslationMemoryCommand(), new ToolsPickProviderCommand(), new ToolsInstallDatabaseCommand());
			AddToToolBar(new FileAlignProjectCommand(), new FileOpenCommand { Caption = "Open" }, new FileSaveCommand { Caption = "Save" }, null,
				new EditAlignShiftUpCommand(), new EditAlignShiftDownCommand(), new EditAlignSwapCellsCommand(), new EditAddCellCommand(),
				new EditRemoveCellCommand(), new EditSplitSegmentCommand(), new EditJoinSegmentsCommand(), null);
			// The combo's title is the label in front of it.
			var filter = new ViewFilterFilesCommand();
			Command.AddLabelTo(ToolBar, filter.DisplayTitle);
			AddToToolBar(filter);
		}

		protected override string OpenFileFilter {
			get { return "Align projects (*.lialign)|*.lialign|All files (*.*)|*.*"; }
		}

		#region The current project

		AlignProject mProject;
		/// <summary>
		/// Empty means no filter; it is reset whenever a project opens.
		/// </summary>
		string mFileTypeFilter = string.Empty;
		/// <summary>
		/// The type list last given to the box, joined by ";". It starts null, so the first update
		/// always fills the list, even with no project, where the joined list is "".
		/// </summary>
		string mFilterItemsShown;

		public override IProject GetCurrentProject() {
			return mProject;
		}

		/// <summary>The file type the File Map shows; "" shows every pair.</summary>
		public string FileTypeFilter {
			get { return mFileTypeFilter; }
		}

		/// <summary>A project opens as the current project with the File Map and the alignment of its first pair.</summary>
		public override void OpenEditorForUrl(IUrl url) {
			// Only .lialign URLs replace the current project; the base editor opens every other
			// URL.
			if (url.HasExtensionIn(AlignProject.Extension))
				OpenProject(url);
			else
				base.OpenEditorForUrl(url);
		}

		/// <summary>The alignment of a file pair of the current project.</summary>
		protected override Editor CreateEditor(IUrl url) {
			// With no project open, or a URL that is no pair's source file, FindPair yields null
			// and no editor opens.
			AlignFilePair pair = mProject == null ? null : mProject.FindPair(url);
			if (pair == null) {
				UA.ReportWarning(string.Format("{0} is not a source file of the open align project.", url.ToUIString()));
				return null;
			}
			var editor = new AlignFileEditor(mProject, pair);
			editor.OwnerEditor = this;
			editor.Open();
			return editor;
		}

		bool OpenProject(IUrl url) {
			AlignProject project;
			try {
				// The project loads before the current one closes, so a file that cannot be read
				// leaves the current project open.
				project = AlignProject.Load(url);
			} catch (Exception e) when (e is IOException || e is XmlException || e is UnauthorizedAccessException) {
				UA.ReportWarning(string.Format("Unable to open the align project {0}.\n\n{1}", url.ToUIString(), e.Message));
				return false;
			}
			// If an alignment or the File Map stays open, the loaded project is dropped and the
			// old one stays current.
			if (!CloseProject())
				return false;
			mProject = project;
			mFileTypeFilter = string.Empty;
			ShowFileMap();
			// A project with no pairs opens with only the File Map.
			if (mProject.Pairs.Count > 0)
				base.OpenEditorForUrl(mProject.Pairs[0].SourceFile.Url);
			return true;
		}

		public override void CloseCurrentProject() {
			CloseProject();
		}

		/// <summary>Closes the alignments (each asks to save) and the File Map; false when one stays open.</summary>
		bool CloseProject() {
			if (mProject == null)
				return true;
			if (!CloseAllEditors())
				return false;
			// Closing the File Map can also be refused; the alignments are already closed then,
			// but mProject stays set.
			Pane pane = PaneDock.FindPane(FileMapPaneName);
			if (pane != null && !pane.PerformClose())
				return false;
			mProject = null;
			return true;
		}

		void ShowFileMap() {
			Pane pane = PaneDock.FindPane(FileMapPaneName);
			// The pane is created and its view loaded only the first time; after that it is reused
			// and reloaded.
			if (pane == null) {
				pane = new Pane { Name = FileMapPaneName, Title = "File Map", Dock = DockStyle.Left };
				PaneDock.InstallPane(pane);
				LoadPaneView(pane);
			}
			ReloadFileMap();
			pane.BringPaneToFrontAndFocus();
		}

		void ReloadFileMap() {
			// The as-cast yields null when the pane holds no FileMapPaneView, and then nothing is
			// reloaded.
			var view = FindPaneView(FileMapPaneName) as FileMapPaneView;
			if (view != null)
				view.Reload(mProject, mFileTypeFilter);
		}

		protected override IPaneView NewPaneView(Pane pane) {
			if (pane.Name == FileMapPaneName)
				return new FileMapPaneView();
			return base.NewPaneView(pane);
		}

		/// <summary>Makes the project of a source file (or folder) and its translation, segments them, saves it and opens it.</summary>
		bool CreateProject(PropertyBag bag) {
			var project = new AlignProject(new Url(bag.GetString("attribute_ProjectFile")), bag.GetString("attribute_SourceLanguage"), bag.GetString("attribute_TargetLanguage"));
			project.AddPairs(new Url(bag.GetString("attribute_SourceFile")), new Url(bag.GetString("attribute_TargetFile")));
			// A single source file always gives one pair, so only a source folder with no file
			// matching one in the target folder ends up here.
			if (project.Pairs.Count == 0) {
				UA.ReportWarning("There are no files of the same name in the two folders to align.");
				return false;
			}
			// Save runs only after every pair is segmented, so a failure in any file leaves
			// nothing written.
			try {
				foreach (AlignFilePair pair in project.Pairs)
					pair.Segment();
				project.Save();
			} catch (Exception e) when (e is IOException || e is XmlException || e is UnauthorizedAccessException) {
				UA.ReportWarning(string.Format("Unable to create the align project {0}.\n\n{1}", project.Url.ToUIString(), e.Message));
				return false;
			}
			// The project is reopened from disk, so the saved file becomes the current project.
			return OpenProject(project.Url);
		}

		/// <summary>Opens the project named on the command line (as the file association starts the program).</summary>
		public override void OnLaunched() {
			// Skip(1) passes over the program path; only the first existing .lialign argument
			// opens, and any later ones are ignored.
			foreach (string arg in Environment.GetCommandLineArgs().Skip(1)) {
				// GetFullPath resolves a relative argument against the working directory.
				var url = new Url(Path.GetFullPath(arg));
				if (url.HasExtensionIn(AlignProject.Extension) && url.DoesFileExist()) {
					OpenEditorForUrl(url);
					return;
				}
			}
		}

		#endregion

		#region Commands

		public override bool OnCommand(CommandContext cc) {
			if (cc.Command is FileAlignProjectCommand)
				return OnFileAlignProjectCommand(cc);
			if (cc.Command is ViewOpenFileMapCommand)
				return OnViewOpenFileMapCommand(cc);
			if (cc.Command is ViewFilterFilesCommand)
				return OnViewFilterFilesCommand(cc);
			if (OnTranslationMemoryCommand(cc))
				return true;
			return base.OnCommand(cc);
		}

		/// <summary>The wizard's values come as the argument, else the wizard asks for them.</summary>
		bool OnFileAlignProjectCommand(CommandContext cc) {
			// An update only claims the command and leaves its state unchanged.
			if (cc.InUpdate)
				return true;
			var bag = cc.Argument as PropertyBag;
			if (bag == null) {
				using (var wizard = new NewAlignProjectWizardDialog()) {
					if (wizard.ShowDialog(FindForm()) != DialogResult.OK) {
						// A cancelled wizard marks the command as aborted, not failed.
						cc.Aborted = true;
						return true;
					}
					bag = wizard.PropertyBag;
				}
			}
			if (!CreateProject(bag))
				cc.Failed = true;
			return true;
		}

		bool OnViewOpenFileMapCommand(CommandContext cc) {
			if (cc.InUpdate) {
				cc.Enabled = mProject != null;
				// The menu item shows as checked while the File Map pane exists.
				cc.Checked = PaneDock.FindPane(FileMapPaneName) != null;
				return true;
			}
			ShowFileMap();
			return true;
		}

		/// <summary>The "Type:" box: all files, or the file types of the project's pairs.</summary>
		bool OnViewFilterFilesCommand(CommandContext cc) {
			if (cc.InUpdate) {
				cc.Enabled = mProject != null;
				// For example, pairs of types xml, txt and xml give ["txt", "xml"], so shown is
				// "txt;xml" and the items are All Files, *.txt and *.xml.
				List<string> types = mProject == null ? new List<string>() : mProject.Pairs.Select(p => p.FileType).Distinct().OrderBy(t => t).ToList();
				string shown = string.Join(";", types);
				// The items are given again only when they change, so an open list is left alone.
				if (shown != mFilterItemsShown) {
					var items = new DialogItemList { new DialogItem(string.Empty, "All Files") };
					items.AddRange(types.Select(t => new DialogItem(t, "*." + t)));
					cc.Items = items;
					mFilterItemsShown = shown;
				}
				cc.Value = mFileTypeFilter;
				return true;
			}
			// An argument that is not a string clears the filter. ShowFileMap also reinstalls the
			// pane if it was closed.
			mFileTypeFilter = cc.Argument as string ?? string.Empty;
			if (mProject != null)
				ShowFileMap();
			return true;
		}

		#endregion

		#region The translation memory

		protected override string ProgramName {
			get { return "Align"; }
		}

		bool OnTranslationMemoryCommand(CommandContext cc) {
			// False lets OnCommand pass every other command to the base editor.
			if (!(cc.Command is ToolsPickProviderCommand || cc.Command is ToolsInstallDatabaseCommand))
				return false;
			if (!cc.InUpdate) {
				if (cc.Command is ToolsPickProviderCommand)
					ChooseTranslationMemory();
				else
					InstallTranslationMemory();
			}
			return true;
		}

		#endregion
	}
}
