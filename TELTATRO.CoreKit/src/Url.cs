using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TELTATRO.CoreKit {
	/// <summary>
	/// A location: a file or folder path, a "resources:" path inside the installed program, or a web address.
	/// </summary>
	public partial interface IUrl {
		string Name { get; }
		string NameWithoutExtension { get; }
		string Extension { get; }
		string OpenAs { get; }
		object Tag { get; }
		string Title { get; }
		bool IsEmpty { get; }
		bool IsLocalFile { get; }
		bool HasExtensionIn(params string[] extensions);
		bool DoesFileExist();
		bool DoesDirectoryExist();
		string ToFileSystemPath();
		string ToUIString();
		string GetFileName();
		IUrl ToNoScheme();
		IUrl ToFolder();
		IUrl ToExtension(string extension);
		IUrl AddExtension(string extension);
		IUrl AddFolder(string name);
		IUrl AddFile(string name);
		IUrl AddFileEscaped(string name);
		IUrl Clone();
		Url ToUrl();
		IUrl ToFileOnly();
		IUrl ToRelative(IUrl basis);
	}

	public partial class Url : IUrl {
		string mValue;

		public Url(string value) {
			// Null becomes an empty value, so IsEmpty is true and IsLocalFile is false.
			mValue = Normalize(value ?? "");
		}

		public Url(IUrl url) : this(url == null ? "" : url.ToString()) {
		}

		public Url(string folder, string name) : this(Path.Combine(folder, name)) {
		}

		public Url(IUrl folder, string name) : this(Path.Combine(folder.ToFileSystemPath(), name)) {
		}

		/// <summary>A new file name with the extension in the temporary folder (the file is not made).</summary>
		public static Url GenerateTemporary(string extension) {
			// The name is a GUID written as 32 hex digits, then a dot and the extension. The
			// extension should therefore be passed without its own dot, or the dot is doubled.
			return new Url(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "." + extension));
		}

		/// <summary>A system folder; one the system lacks (Program Files on Linux) is the shared data folder.</summary>
		public Url(Environment.SpecialFolder folder) : this(Environment.GetFolderPath(folder).Length > 0
			? Environment.GetFolderPath(folder) : Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)) {
		}

		public static Url CreateWithTitle(string url, string title) {
			return new Url(url) { Title = title };
		}

		static string Normalize(string value) {
			if (value.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				value = Uri.UnescapeDataString(value.Substring(7));
			if (IsPath(value))
				value = value.Replace('\\', Path.DirectorySeparatorChar);
			return value;
		}

		static bool IsPath(string value) {
			int colon = value.IndexOf(':');
			// No colon, or a colon second as in "D:\a", means a file path. "resources:img/a.png"
			// has its colon at index 9, so it is not a path.
			return colon < 0 || colon == 1;
		}

		public string Scheme {
			// For a value that is not a path, the scheme is the text before the first colon, for
			// example "resources".
			get { return IsPath(mValue) ? "file" : mValue.Substring(0, mValue.IndexOf(':')); }
		}

		public string Title { get; set; }
		public string OpenAs { get; set; }
		public object Tag { get; set; }
		public bool KnownFolder { get; set; }

		public bool IsEmpty {
			get { return mValue.Length == 0; }
		}

		public bool IsLocalFile {
			get { return !IsEmpty && Scheme == "file"; }
		}

		public string Name {
			// Trailing separators are trimmed first, so a folder written as a/b/ is named b rather
			// than an empty string.
			get { return Path.GetFileName(mValue.TrimEnd('/', '\\')); }
		}

		public string NameWithoutExtension {
			get { return Path.GetFileNameWithoutExtension(Name); }
		}

		/// <summary>The extension without its dot, or "".</summary>
		public string Extension {
			get { return Path.GetExtension(Name).TrimStart('.'); }
		}

		public bool HasExtensionIn(params string[] extensions) {
			string ext = Extension;
			// Each argument may hold several extensions split by ';', with or without a dot, and
			// the comparison ignores case. So "XLF;.htm" matches a.htm.
			return extensions.Where(e => e != null).SelectMany(e => e.Split(';')).Any(e => e.TrimStart('.').Equals(ext, StringComparison.OrdinalIgnoreCase));
		}

		public bool DoesFileExist() {
			return IsLocalFile && File.Exists(mValue);
		}

		public bool DoesDirectoryExist() {
			return IsLocalFile && Directory.Exists(mValue);
		}

		public string ToFileSystemPath() {
			if (IsLocalFile)
				return mValue;
			// A resources: value maps below the program's Resources folder. Any other scheme that
			// is not a file comes back as the raw string.
			return Scheme == "resources" ? ResourcesPath(mValue.Substring("resources:".Length)) : mValue;
		}

		/// <summary>Resources are files below the folder "Resources" beside the program.</summary>
		static string ResourcesPath(string relative) {
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", relative.Replace('/', Path.DirectorySeparatorChar));
		}

		public string ToUIString() {
			return Title ?? mValue;
		}

		public string GetFileName() {
			return Name;
		}

		public IUrl ToNoScheme() {
			return IsPath(mValue) ? Clone() : new Url(mValue.Substring(mValue.IndexOf(':') + 1).TrimStart('/'));
		}

		public string[] ToRelativeSegments(IUrl basis) {
			string value = mValue;
			// Only a prefix equal to the basis text is cut. Otherwise the whole value is split on
			// either separator, with empty pieces dropped.
			if (basis != null && value.StartsWith(basis.ToString()))
				value = value.Substring(basis.ToString().Length);
			return value.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
		}

		public IUrl ToFolder() {
			// GetDirectoryName gives null for a root, and that becomes an empty Url.
			return new Url(Path.GetDirectoryName(mValue.TrimEnd('/', '\\')) ?? "");
		}

		/// <summary>The last part of the path (the name of a file or folder) alone.</summary>
		public IUrl ToFileOnly() {
			return new Url(Name);
		}

		/// <summary>The path relative to a folder.</summary>
		public IUrl ToRelative(IUrl basis) {
			// The trailing separator makes Uri treat the basis as a folder; without it,
			// MakeRelativeUri would resolve against the folder's parent. For example, basis
			// /p/docs and value /p/docs/a b.txt give "a b.txt" after unescaping.
			string folder = Path.GetFullPath(basis.ToFileSystemPath()).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
			return new Url(Uri.UnescapeDataString(new Uri(folder).MakeRelativeUri(new Uri(Path.GetFullPath(mValue))).ToString()));
		}

		public IUrl ToExtension(string extension) {
			return new Url(Path.ChangeExtension(mValue, extension));
		}

		public IUrl AddExtension(string extension) {
			// Appends rather than replaces: a.xlf with "htm" gives a.xlf.htm, whereas ToExtension
			// would give a.htm.
			return new Url(mValue + "." + extension.TrimStart('.'));
		}

		public IUrl AddFolder(string name) {
			return new Url(Path.Combine(mValue, name));
		}

		public IUrl AddFile(string name) {
			return new Url(Path.Combine(mValue, name));
		}

		/// <summary>Adds a file whose name is made safe for the file system.</summary>
		public IUrl AddFileEscaped(string name) {
			foreach (char c in Path.GetInvalidFileNameChars())
				name = name.Replace(c, '_');
			return AddFile(name);
		}

		public void AppendFolder(string name) {
			// The only member that changes this Url in place. Clones made earlier keep the old
			// value.
			mValue = Path.Combine(mValue, name);
		}

		public IUrl Clone() {
			// A shallow copy: the object held in Tag is shared, not copied.
			return (Url)MemberwiseClone();
		}

		public Url ToUrl() {
			return this;
		}

		public static Url UserDocumentsPath {
			get { return new Url(Environment.GetFolderPath(Environment.SpecialFolder.Personal)); }
		}

		public static Url CompanyUserApplicationDataPath {
			get { return new Url(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorbeTra")); }
		}

		public override string ToString() {
			return mValue;
		}

		public override bool Equals(object obj) {
			// Equal to any IUrl whose text matches ordinally, including case. Title, OpenAs and
			// Tag are ignored.
			return obj is IUrl && string.Equals(obj.ToString(), mValue, StringComparison.Ordinal);
		}

		public override int GetHashCode() {
			return mValue.GetHashCode();
		}
	}

	public class UrlList : List<IUrl> {
		public UrlList() {
		}

		public UrlList(string list, char separator) {
			// Empty entries are skipped, so "a;;b" split on ';' gives two urls.
			foreach (string s in (list ?? "").Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries))
				Add(new Url(s));
		}

		public string ToString(string separator) {
			return string.Join(separator, this.Select(u => u.ToString()));
		}
	}
}
