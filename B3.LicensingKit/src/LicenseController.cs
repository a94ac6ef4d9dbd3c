using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using Microsoft.Win32;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using Registry = Microsoft.Win32.Registry;

namespace B3.LicensingKit {
	/// <summary>
	/// Decides whether the program may run: with a licence key that the public key verifies, or as
	/// a trial of TrialLength days from the first run. The trial start is kept in the registry.
	/// </summary>
	public class LicenseController {
		public int ListenPort { get; set; }
		public Url PublicKey { get; set; }
		public Url RegistrationPublicKey { get; set; }
		public Url SubscriptionPublicKey { get; set; }
		public string ECommercePage { get; set; }
		public Url WizardIcon { get; set; }
		public string RegisterBenefits { get; set; }
		public string TrialLimitations { get; set; }
		public int TrialLength { get; set; }
		public int TrialVersion { get; set; }
		public string KeyVersion { get; set; }

		string mRegistryRoot = "Lingo";

		string KeyPath {
			get { return @"Software\TorbeTra\" + mRegistryRoot + @"\License"; }
		}

		/// <summary>When the trial started: the first run of this trial version.</summary>
		public DateTime TrialStart {
			get {
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath)) {
					string name = "TrialStart" + TrialVersion;
					DateTime start;
					if (!DateTime.TryParseExact(key.GetValue(name) as string, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out start)) {
						start = DateTime.Today;
						key.SetValue(name, start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
					}
					return start;
				}
			}
		}

		/// <summary>Days of the trial left; none when the trial start lies after today.</summary>
		public int TrialDaysLeft {
			get {
				int days = (int)(DateTime.Today - TrialStart).TotalDays;
				return days < 0 ? 0 : Math.Max(0, TrialLength - days);
			}
		}

		public bool IsLicensed {
			get {
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
					return Verify(key.GetValue("Key") as string);
			}
		}

		/// <summary>The start-up check: true when the program may run; sets GlobalVariables.InTrial.</summary>
		public bool Check(TELTATRO.AppKit.Application application) {
			mRegistryRoot = application.RegistryRoot;
			GlobalVariables.InTrial = !IsLicensed;
			if (!GlobalVariables.InTrial || TrialDaysLeft > 0)
				return true;
			new UserAgent().ReportError(string.Format("The {0}-day trial of {1} has ended. To go on using it, buy a license at {2}.", TrialLength, application.Title, ECommercePage), application.Title);
			return false;
		}

		/// <summary>Stores the key when it verifies; false when it does not.</summary>
		public bool Activate(string licenseKey) {
			if (!Verify(licenseKey))
				return false;
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
				key.SetValue("Key", licenseKey);
			GlobalVariables.InTrial = false;
			return true;
		}

		/// <summary>
		/// A key is "data.signature" in base 64: data names the key version, and the signature is
		/// made with the private key whose public half PublicKey holds. No public key, no licence.
		/// </summary>
		bool Verify(string licenseKey) {
			string path = PublicKey == null ? null : PublicKey.ToFileSystemPath();
			if (string.IsNullOrEmpty(licenseKey) || path == null || !File.Exists(path))
				return false;
			string[] parts = licenseKey.Trim().Split('.');
			if (parts.Length != 2)
				return false;
			try {
				byte[] data = Convert.FromBase64String(parts[0]);
				byte[] signature = Convert.FromBase64String(parts[1]);
				using (var rsa = new RSACryptoServiceProvider()) {
					rsa.FromXmlString(File.ReadAllText(path));
					return rsa.VerifyData(data, new SHA1CryptoServiceProvider(), signature)
						&& Encoding.UTF8.GetString(data).StartsWith(KeyVersion + ":", StringComparison.Ordinal);
				}
			} catch (FormatException) {
				return false;
			} catch (CryptographicException) {
				return false;
			}
		}
	}
}
