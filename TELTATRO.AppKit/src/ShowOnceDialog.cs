using System.Windows.Forms;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit {
	/// <summary>A message the user can ask not to be shown again; the answer is kept in the settings under the dialog's key.</summary>
	public static class ShowOnceDialog {
		public static DialogResult RunOKDialog(IWin32Window owner, string message, string registryKey) {
			string key = "ShowOnce/" + registryKey;
			if (!Registry.Shared.GetBool(key, true))
				return DialogResult.OK;
			var ua = new UserAgent();
			if (ua.Show(message + "\n\nShow this message again?", null, MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.No)
				Registry.Shared.Set(key, false);
			return DialogResult.OK;
		}
	}
}
