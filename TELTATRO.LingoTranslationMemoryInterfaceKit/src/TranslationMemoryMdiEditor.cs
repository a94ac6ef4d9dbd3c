using System.IO;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.LingoTranslationMemoryInterfaceKit {
	/// <summary>
	/// A main window attached to a translation memory (Lingo's and Align's): chooses and installs it,
	/// and keeps the choice in the settings.
	/// </summary>
	public abstract class TranslationMemoryMdiEditor : MdiEditor {
		const string TranslationMemoryKey = "TranslationMemory";
		const string TranslationMemoryFilter = "Translation memories (*.lidb)|*.lidb|All files (*.*)|*.*";
		protected LingoTranslationMemoryController mTranslationMemory;
		bool mTranslationMemoryDeclined;

		/// <summary>The program's name, for the question that asks for a memory.</summary>
		protected abstract string ProgramName { get; }

		public override ITranslationMemoryController TranslationMemory {
			get { return mTranslationMemory; }
		}

		/// <summary>
		/// The attached memory; else the one chosen before, else (outside a menu update, and
		/// until the user declines once) asks to choose or install one. Null when there is none.
		/// </summary>
		public override ITranslationMemoryController AssureTranslationMemoryProvider() {
			if (ChosenTranslationMemory() != null)
				return mTranslationMemory;
			if (CommandRouter.Updating || mTranslationMemoryDeclined)
				return null;
			DialogResult answer = UA.ConfirmYesNoCancel(ProgramName + " has no translation memory yet.\nChoose 'Yes' to choose a translation memory, 'No' to install a new one.");
			if (answer == DialogResult.Yes)
				ChooseTranslationMemory();
			else if (answer == DialogResult.No)
				InstallTranslationMemory();
			mTranslationMemoryDeclined = mTranslationMemory == null;
			return mTranslationMemory;
		}

		/// <summary>The attached memory, else the one chosen before (attached now, without asking); null when there is none.</summary>
		protected LingoTranslationMemoryController ChosenTranslationMemory() {
			if (mTranslationMemory != null)
				return mTranslationMemory;
			string chosen = Registry.Shared.GetString(TranslationMemoryKey, null);
			if (!string.IsNullOrEmpty(chosen) && File.Exists(chosen))
				AttachTranslationMemory(new Url(chosen));
			return mTranslationMemory;
		}

		/// <summary>Attaches the memory at the url (a new file becomes a new memory) and keeps the choice; false when it cannot be opened.</summary>
		public bool AttachTranslationMemory(IUrl url) {
			TranslationMemoryController tm = TranslationMemoryController.Create(url);
			if (tm == null) {
				UA.ReportWarning(string.Format("Failed to connect to the Translation Memory {0}", url.ToUIString()));
				return false;
			}
			if (mTranslationMemory != null)
				mTranslationMemory.Close();
			mTranslationMemory = (LingoTranslationMemoryController)tm;
			mTranslationMemoryDeclined = false;
			Registry.Shared.Set(TranslationMemoryKey, url.ToFileSystemPath());
			if (ExecContext != null)
				ExecContext.SetStatus(string.Format("Translation memory: {0}", tm.DatabaseName));
			return true;
		}

		protected string AskFile(FileDialog dialog, string title) {
			if (string.IsNullOrEmpty(dialog.Filter))
				dialog.Filter = TranslationMemoryFilter;
			dialog.Title = title;
			using (dialog)
				return dialog.ShowDialog(FindForm()) == DialogResult.OK ? dialog.FileName : null;
		}

		protected void ChooseTranslationMemory() {
			string path = AskFile(new OpenFileDialog { CheckFileExists = true }, "Choose Translation Memory");
			if (path != null)
				AttachTranslationMemory(new Url(path));
		}

		protected void InstallTranslationMemory() {
			string path = AskFile(new SaveFileDialog { DefaultExt = TranslationMemoryController.Extension, FileName = "TranslationMemory.lidb" }, "Install Translation Memory");
			if (path == null)
				return;
			if (mTranslationMemory != null && string.Equals(Path.GetFullPath(path), Path.GetFullPath(mTranslationMemory.ConnectionUrl.ToFileSystemPath())))
				mTranslationMemory.Close();
			// The file dialog has asked before an existing file is replaced.
			if (File.Exists(path))
				File.Delete(path);
			if (AttachTranslationMemory(new Url(path)))
				UA.ConfirmOK(string.Format("Installed the translation memory {0}.", mTranslationMemory.DatabaseName));
		}
	}
}
