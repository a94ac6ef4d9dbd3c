/*
 * Holds the program's identity and settings, and drives its start-up and main window. The
 * constructor sets Application.Shared to the new instance, which EditorForm reads for its title
 * and icon. StartUpShared must run first: it collects the command-line files, shows an optional
 * splash and runs the start-up checks, leaving the result in CanRun. RunEditor does nothing unless
 * CanRun is true; otherwise it builds an EditorForm, opens the command-line files and runs the
 * message loop. EditorForm passes keys to the editor's accelerators first and asks the editor
 * before the user closes it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using B3.CheckForUpdatesKit;
using B3.LicensingKit;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit {
	/// <summary>
	/// The program object: what it is called, where it keeps its settings, and how it starts.
	/// </summary>
	public abstract class Application {
		public static Application Shared { get; private set; }

		public abstract string RegistryRoot { get; }
		public abstract string Title { get; }
		public abstract string AboutImageFile { get; }
		public abstract string SplashImageFile { get; }
		public abstract ReleaseStatus ReleaseStatus { get; }

		public bool RunSplash { get; set; }
		public bool SupportsLocalization { get; set; }
		public bool SupportsLocalizationEditor { get; set; }
		public Dependency SqlServerCompactDependency { get; set; }
		public DateTime ExpiresOn { get; set; }
		public Url WizardIcon { get; set; }
		public Icon Icon { get; set; }
		public LicenseController LicenseController { get; set; }
		public CheckForUpdatesController CheckForUpdatesController { get; set; }
		public Url DebugReportUrl { get; set; }
		public Url StartPageUrl { get; set; }
		public Url GettingStartedGuideUrl { get; set; }
		public Url VideoTutorialsUrl { get; set; }
		public Url UserForumsUrl { get; set; }
		public UrlList HelpGuides { get; private set; }

		/// <summary>The files named on the command line, handed to the main window.</summary>
		public string[] CommandLineFiles { get; set; }

		/// <summary>False when a start-up check (expiry, licence) stops the program from running.</summary>
		public bool CanRun { get; private set; }

		protected Application() {
			HelpGuides = new UrlList();
			CommandLineFiles = new string[0];
			// The last Application constructed wins, so Shared refers to that one.
			Shared = this;
		}

		/// <summary>
		/// The start-up every program shares: splash, expiry, the embedded database, shared setup,
		/// file extensions, licence and the update check, in that order.
		/// </summary>
		public void StartUpShared() {
			System.Windows.Forms.Application.EnableVisualStyles();
			string[] args = Environment.GetCommandLineArgs();
			// The first argument is the program's own path, so skipping it leaves only the files;
			// for example, "app.exe a.txt b.txt" gives ["a.txt", "b.txt"].
			CommandLineFiles = args.Length > 1 ? args.Skip(1).ToArray() : new string[0];
			Form splash = RunSplash ? ShowSplash() : null;
			try {
				// The && skips the database check once expiry fails. An early return leaves CanRun
				// false, so RunEditor does nothing, and the finally block still closes the splash.
				CanRun = CheckExpiry() && CheckDatabase();
				if (!CanRun)
					return;
				InitShared();
				RegisterFileExtensions();
				// The licence check can turn CanRun false even after shared setup and file
				// registration have already run.
				if (LicenseController != null)
					CanRun = LicenseController.Check(this);
				// The update check starts only when the program will run, and it calls
				// ReportNewerVersion when it finds a newer version.
				if (CanRun && CheckForUpdatesController != null)
					CheckForUpdatesController.CheckInBackground(Version, ReportNewerVersion);
			} finally {
				if (splash != null)
					splash.Close();
			}
		}

		public string Version {
			// This is the version passed to the update check; "5.0" is used when there is no entry
			// assembly.
			get { return Assembly.GetEntryAssembly() == null ? "5.0" : Assembly.GetEntryAssembly().GetName().Version.ToString(); }
		}

		/// <summary>Tells the user of the newer version the update check found.</summary>
		void ReportNewerVersion(string version) {
			new UserAgent().ConfirmOK(string.Format("A newer version of {0} is available: {1}.", Title, version));
		}

		Form ShowSplash() {
			Image image = ApplicationResources.Shared.LoadImage(SplashImageFile);
			// When the image is missing, no splash is shown and StartUpShared has nothing to
			// close.
			if (image == null)
				return null;
			Form splash = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.CenterScreen, ClientSize = image.Size, BackgroundImage = image, ShowInTaskbar = false };
			splash.Show();
			// Refresh paints the splash straight away, because the message loop has not started
			// yet and the start-up checks run on this same thread.
			splash.Refresh();
			return splash;
		}

		bool CheckExpiry() {
			// A default ExpiresOn means the program never expires; otherwise it runs only while
			// the current time is before ExpiresOn.
			if (ExpiresOn == default(DateTime) || DateTime.Now < ExpiresOn)
				return true;
			new UserAgent().ReportError(string.Format("This version of {0} expired on {1:d}.", Title, ExpiresOn), Title);
			return false;
		}

		bool CheckDatabase() {
			// Only a Required dependency is checked; any other setting passes.
			if (SqlServerCompactDependency != Dependency.Required || GlobalVariables.CheckSqlServerCompactAvailable())
				return true;
			new UserAgent().ReportError("The embedded database engine that " + Title + " needs is not installed.", Title);
			return false;
		}

		protected virtual void InitShared() {
		}

		protected virtual void RegisterFileExtensions() {
		}

		/// <summary>Associates files ending in ext with this program, for the current user.</summary>
		protected internal void RegisterFileExtension(string ext, string progId, string description) {
			// Registry failures from missing rights or I/O errors are swallowed, so start-up goes
			// on without the association.
			try {
				// Writes under the current user's Software\Classes key: the ".ext" key names
				// progId, and progId's open command starts this program with the file as "%1".
				using (var classes = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Classes")) {
					using (var key = classes.CreateSubKey("." + ext))
						key.SetValue("", progId);
					using (var key = classes.CreateSubKey(progId)) {
						key.SetValue("", description);
						using (var command = key.CreateSubKey(@"shell\open\command"))
							command.SetValue("", "\"" + Assembly.GetEntryAssembly()?.Location + "\" \"%1\"");
					}
				}
			} catch (Exception e) when (e is UnauthorizedAccessException || e is IOException || e is System.Security.SecurityException) {
			}
		}

		/// <summary>Makes the main window for the editor, handing it the files named on the command line.</summary>
		public Form CreateMainWindow(Editor editor) {
			Form form = new EditorForm(editor);
			foreach (string file in CommandLineFiles)
				editor.OpenEditorForUrl(new Url(Path.GetFullPath(file)));
			return form;
		}

		public void RunEditor(Editor editor) {
			if (!CanRun)
				return;
			Form form = CreateMainWindow(editor);
			// OnLaunched runs only once the window is actually on screen.
			form.Shown += (s, e) => editor.OnLaunched();
			// Run blocks until the main form closes.
			System.Windows.Forms.Application.Run(form);
		}
	}

	/// <summary>The top-level window that holds the root editor.</summary>
	public class EditorForm : Form {
		public Editor Editor { get; private set; }

		public EditorForm(Editor editor) {
			Editor = editor;
			Text = Application.Shared.Title;
			// The ?? keeps the form's default icon when the application sets none.
			Icon = Application.Shared.Icon ?? Icon;
			Size = new Size(1100, 750);
			StartPosition = FormStartPosition.CenterScreen;
			editor.Dock = DockStyle.Fill;
			Controls.Add(editor);
			KeyPreview = true;
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData) {
			// Keys the editor's accelerators handle never reach the base processing.
			return Editor.LookupAccelerator(keyData) || base.ProcessCmdKey(ref msg, keyData);
		}

		protected override void OnFormClosing(FormClosingEventArgs e) {
			base.OnFormClosing(e);
			// Only a close by the user asks the editor; when PerformClose returns false, the
			// window stays open. Other close reasons skip the question.
			if (e.CloseReason == CloseReason.UserClosing && !Editor.PerformClose())
				e.Cancel = true;
		}
	}
}
