using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

using Microsoft.Win32;

namespace B3.CheckForUpdatesKit {
	/// <summary>
	/// Asks the update server, once a day and in the background, whether a newer version is out.
	/// </summary>
	public class CheckForUpdatesController {
		string mRegistryRoot;

		public CheckForUpdatesController(string registryRoot) {
			mRegistryRoot = registryRoot;
		}

		/// <summary>The newer version the server named at the last check, or null.</summary>
		public string NewerVersion { get; private set; }

		/// <summary>Checks on another thread; a newer version is handed to found on the calling thread's message loop.</summary>
		public void CheckInBackground(string currentVersion, Action<string> found) {
			var context = new WindowsFormsSynchronizationContext();
			new Thread(() => {
				Check(currentVersion);
				if (NewerVersion != null)
					context.Post(state => found(NewerVersion), null);
			}) { IsBackground = true }.Start();
		}

		public void Check(string currentVersion) {
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\TorbeTra\" + mRegistryRoot + @"\CheckForUpdates")) {
				string today = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
				if (today == key.GetValue("LastCheck") as string)
					return;
				key.SetValue("LastCheck", today);
			}
			string latest = UpdateServer.LatestVersion(mRegistryRoot);
			Version current, offered;
			if (Version.TryParse(currentVersion, out current) && Version.TryParse(latest, out offered) && offered > current)
				NewerVersion = latest;
		}
	}
}
