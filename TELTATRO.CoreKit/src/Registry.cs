using System;

namespace TELTATRO.CoreKit {
	/// <summary>
	/// The settings of the program, kept in the user's registry below Software/&lt;company&gt;/&lt;program&gt;;
	/// keys may name sub keys with "/" ("DefaultLanguages/SourceLanguage").
	/// </summary>
	public class Registry {
		static Registry sShared;
		readonly string mPath;

		public Registry(string path) {
			mPath = path;
		}

		/// <summary>A registry below a parent one.</summary>
		public Registry(Registry parent, string name) : this(parent.mPath + "\\" + name) {
		}

		public static Registry Shared {
			get {
				if (sShared == null) {
					var app = TELTATRO.AppKit.Application.Shared;
					sShared = new Registry("Software\\" + TELTATRO.AppKit.GlobalVariables.Company + "\\" + (app == null ? "Lingo" : app.RegistryRoot));
				}
				return sShared;
			}
		}

		/// <summary>The settings all the company's programs share.</summary>
		public static Registry SharedTorbeTra {
			get { return new Registry("Software\\" + TELTATRO.AppKit.GlobalVariables.Company); }
		}

		/// <summary>Where a program the company's programs work with is installed: null when it is not (as the stand-ins report), else its path as its setup recorded it.</summary>
		public static IUrl GetTorbeTraApplicationPath(string name) {
			if (name == TELTATRO.Stubs.AuthoringApplication.Name)
				return TELTATRO.Stubs.AuthoringApplication.InstallPath;
			string path = SharedTorbeTra.GetString("Applications/" + name + "/Path", null);
			return path == null ? null : new Url(path);
		}

		public bool GetBool(string key, bool defaultValue) {
			return GetBoolean(key, defaultValue);
		}

		public void SetAttribute(string key, string value) {
			Set(key, value);
		}

		public string Path {
			get { return mPath; }
		}

		void Split(string key, out string subKey, out string name) {
			key = key.Replace('/', '\\');
			int i = key.LastIndexOf('\\');
			subKey = i < 0 ? mPath : mPath + "\\" + key.Substring(0, i);
			name = i < 0 ? key : key.Substring(i + 1);
		}

		public string GetString(string key) {
			return GetString(key, null);
		}

		public string GetString(string key, string defaultValue) {
			string subKey, name;
			Split(key, out subKey, out name);
			try {
				using (var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(subKey)) {
					object v = k == null ? null : k.GetValue(name);
					return v == null ? defaultValue : v.ToString();
				}
			} catch (Exception) {
				return defaultValue;
			}
		}

		public bool GetBoolean(string key, bool defaultValue) {
			string s = GetString(key, null);
			return s == null ? defaultValue : s == "true" || s == "1" || s == "True";
		}

		public void Set(string key, object value) {
			string subKey, name;
			Split(key, out subKey, out name);
			using (var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(subKey)) {
				if (value == null)
					k.DeleteValue(name, false);
				else
					k.SetValue(name, value is bool ? ((bool)value ? "true" : "false") : value.ToString());
			}
		}
	}
}
