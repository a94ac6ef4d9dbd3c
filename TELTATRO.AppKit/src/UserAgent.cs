using System;
using System.Diagnostics;
using System.Windows.Forms;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit {
	/// <summary>
	/// Speaks to the user: Format sets the message, the Report and Confirm calls show it.
	/// </summary>
	public class UserAgent {
		/// <summary>Answers in place of the message box when set (tests set it).</summary>
		public static Func<string, MessageBoxButtons, DialogResult> Responder { get; set; }

		public string Message { get; set; }

		public void Format(string format, params object[] args) {
			Message = args.Length == 0 ? format : string.Format(format, args);
		}

		public DialogResult Show(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon) {
			if (Responder != null)
				return Responder(message, buttons);
			return MessageBox.Show(message, title ?? Application.Shared?.Title, buttons, icon);
		}

		public void ReportException() {
			ReportException(Message);
		}

		public void ReportException(string message) {
			ReportError(message, null);
		}

		public void ReportError(string message, string title) {
			Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public void ReportWarning(string message) {
			ReportWarning(message, null);
		}

		public void ReportWarning(string message, string title) {
			Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}

		public void ConfirmOK() {
			ConfirmOK(Message);
		}

		public void ConfirmOK(string message) {
			Show(message, null, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public bool ConfirmYesNo() {
			return Show(Message, null, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		public DialogResult ConfirmYesNoCancel() {
			return ConfirmYesNoCancel(Message);
		}

		public DialogResult ConfirmYesNoCancel(string message) {
			return Show(message, null, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
		}

		/// <summary>Hands the file to the system with the verb ("open", "default"); false when that fails.</summary>
		public bool TrySendFile(string verb, IUrl url) {
			try {
				Process.Start(new ProcessStartInfo(url.ToFileSystemPath()) { UseShellExecute = true });
				return true;
			} catch (Exception e) when (e is System.ComponentModel.Win32Exception || e is InvalidOperationException || e is System.IO.FileNotFoundException) {
				return false;
			}
		}

		/// <summary>Opens the file in a new instance of the program at appPath (appId names the program).</summary>
		public void OpenRemoteFileWithFreshApp(string appId, IUrl appPath, IUrl file) {
			Process.Start(new ProcessStartInfo(appPath.ToFileSystemPath(), "\"" + file.ToFileSystemPath() + "\"") { UseShellExecute = false });
		}
	}
}
