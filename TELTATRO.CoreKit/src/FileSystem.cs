using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace TELTATRO.CoreKit {
	/// <summary>How far a file system walk goes.</summary>
	public enum FileTreeOperation {
		/// <summary>Only the given folder.</summary>
		SingleDirectory,
		/// <summary>The folder and all folders below it.</summary>
		EntireTree,
		/// <summary>The entire tree, leaving out hidden files and folders.</summary>
		SkipHidden,
		/// <summary>The entire tree; matching files count as well as matching folders.</summary>
		CollectFilesAndSubTrees
	}

	/// <summary>
	/// File operations on urls: collecting files by pattern, copying, moving, deleting.
	/// </summary>
	public partial class FileSystem {
		static FileSystem sShared;
		readonly UrlList mExcludeFolders = new UrlList();
		Regex mExcludeFilter;

		public static FileSystem Shared {
			get {
				if (sShared == null)
					sShared = new FileSystem();
				return sShared;
			}
		}

		/// <summary>The extension of the property file that goes beside a file.</summary>
		public static string PropertyFileExtension {
			get { return "props"; }
		}

		public ExecContext ExecContext { get; set; }

		/// <summary>Decides for each file and folder met in a walk whether it is taken (a folder: entered).</summary>
		public Func<IUrl, bool> Evaluator { get; set; }

		/// <summary>Folders a walk does not enter.</summary>
		public UrlList ExcludeFolders {
			get { return mExcludeFolders; }
		}

		/// <summary>Sets the name patterns ("a;b*") of folders a walk does not enter; null for none.</summary>
		public void SetExcludeFilter2(string filter) {
			mExcludeFilter = string.IsNullOrEmpty(filter) ? null : PatternToRegex(filter);
		}

		#region Collecting

		public UrlList CollectFiles(IUrl root, string filter) {
			return CollectFiles(root, filter, FileTreeOperation.EntireTree);
		}

		public UrlList CollectFiles(IUrl root, string filter, FileTreeOperation ops) {
			UrlList result = new UrlList();
			Walk(root.ToFileSystemPath(), PatternToRegex(filter), ops, false, true, result);
			return result;
		}

		public UrlList CollectFolders(IUrl root, string filter) {
			return CollectFolders(root, filter, FileTreeOperation.EntireTree);
		}

		public UrlList CollectFolders(IUrl root, string filter, FileTreeOperation ops) {
			UrlList result = new UrlList();
			CollectFolders(root, result, filter, ops);
			return result;
		}

		public void CollectFolders(IUrl root, UrlList into, string filter, FileTreeOperation ops) {
			Walk(root.ToFileSystemPath(), PatternToRegex(filter), ops, true, ops == FileTreeOperation.CollectFilesAndSubTrees, into);
		}

		void Walk(string folder, Regex pattern, FileTreeOperation ops, bool folders, bool files, UrlList into) {
			if (!Directory.Exists(folder))
				return;
			if (ExecContext != null)
				ExecContext.ThrowOnAborted();
			if (files) {
				foreach (string f in Directory.GetFiles(folder).OrderBy(s => s, StringComparer.Ordinal)) {
					if (ops == FileTreeOperation.SkipHidden && IsHidden(f))
						continue;
					Url u = new Url(f);
					if (pattern.IsMatch(u.Name) && (Evaluator == null || Evaluator(u)))
						into.Add(u);
				}
			}
			foreach (string d in Directory.GetDirectories(folder).OrderBy(s => s, StringComparer.Ordinal)) {
				Url u = new Url(d);
				if (ops == FileTreeOperation.SkipHidden && IsHidden(d))
					continue;
				if (mExcludeFilter != null && mExcludeFilter.IsMatch(u.Name))
					continue;
				if (mExcludeFolders.Any(x => PathsEqual(x.ToFileSystemPath(), d)))
					continue;
				if (Evaluator != null && !Evaluator(u))
					continue;
				if (folders && pattern.IsMatch(u.Name))
					into.Add(u);
				if (ops != FileTreeOperation.SingleDirectory)
					Walk(d, pattern, ops, folders, files, into);
			}
		}

		static bool IsHidden(string path) {
			return Path.GetFileName(path).StartsWith(".") || (File.GetAttributes(path) & FileAttributes.Hidden) != 0;
		}

		static bool PathsEqual(string a, string b) {
			return string.Equals(a.TrimEnd('/', '\\'), b.TrimEnd('/', '\\'), StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>"*.xlf;*.skl" to one regular expression on names; a bare extension means "*.ext".</summary>
		public static Regex PatternToRegex(string filter) {
			if (string.IsNullOrEmpty(filter))
				filter = "*";
			List<string> parts = new List<string>();
			foreach (string p in filter.Split(new[] { ';', '|' }, StringSplitOptions.RemoveEmptyEntries)) {
				string pat = p.Trim();
				if (pat.Length == 0)
					continue;
				if (pat.IndexOfAny(new[] { '*', '?', '.' }) < 0)
					pat = "*." + pat;
				parts.Add("^" + Regex.Escape(pat).Replace(@"\*", ".*").Replace(@"\?", ".") + "$");
			}
			return new Regex(string.Join("|", parts), RegexOptions.IgnoreCase);
		}

		#endregion

		#region Queries

		public bool DoesExist(IUrl url) {
			return File.Exists(url.ToFileSystemPath()) || Directory.Exists(url.ToFileSystemPath());
		}

		public bool IsFolder(IUrl url) {
			return Directory.Exists(url.ToFileSystemPath());
		}

		public bool IsReadOnly(IUrl url) {
			return File.Exists(url.ToFileSystemPath()) && (File.GetAttributes(url.ToFileSystemPath()) & FileAttributes.ReadOnly) != 0;
		}

		public void SetReadOnly(IUrl url, bool readOnly) {
			string path = url.ToFileSystemPath();
			FileAttributes a = File.GetAttributes(path);
			File.SetAttributes(path, readOnly ? a | FileAttributes.ReadOnly : a & ~FileAttributes.ReadOnly);
		}

		/// <summary>The property file that goes with a file.</summary>
		public IUrl GetFilePropertyFile(IUrl url) {
			return url.AddExtension(PropertyFileExtension);
		}

		/// <summary>The url itself when nothing is there, else the first free "name 2", "name 3"...</summary>
		public IUrl GenerateUniqueUrl(IUrl url) {
			if (!DoesExist(url))
				return url;
			IUrl folder = url.ToFolder();
			string ext = url.Extension;
			for (int i = 2; ; i++) {
				string name = url.NameWithoutExtension + " " + i + (string.IsNullOrEmpty(ext) ? "" : "." + ext);
				IUrl candidate = folder.AddFile(name);
				if (!DoesExist(candidate))
					return candidate;
			}
		}

		public string ReadStringFromDisk(IUrl url) {
			return File.ReadAllText(url.ToFileSystemPath(), Encoding.UTF8);
		}

		#endregion

		#region Changing

		public void CreateDirectory(IUrl url) {
			Directory.CreateDirectory(url.ToFileSystemPath());
		}

		public void CopyFile(IUrl from, IUrl to) {
			string target = to.ToFileSystemPath();
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			if (File.Exists(target))
				File.SetAttributes(target, FileAttributes.Normal);
			File.Copy(from.ToFileSystemPath(), target, true);
		}

		public void CopyFileToFolder(IUrl file, IUrl folder) {
			CopyFile(file, folder.AddFile(file.Name));
		}

		/// <summary>Copies the files below one folder that match filter and not exclude into another, keeping their subfolders.</summary>
		public void CopyContents(IUrl from, IUrl to, string filter, string exclude, FileTreeOperation ops) {
			Regex excluded = string.IsNullOrEmpty(exclude) ? null : PatternToRegex(exclude);
			string root = from.ToFileSystemPath().TrimEnd('/', '\\');
			foreach (IUrl f in CollectFiles(from, filter, ops)) {
				if (excluded != null && excluded.IsMatch(f.Name))
					continue;
				string rel = f.ToFileSystemPath().Substring(root.Length).TrimStart('/', '\\');
				CopyFile(f, new Url(Path.Combine(to.ToFileSystemPath(), rel)));
			}
		}

		public void MoveFile(IUrl from, IUrl to) {
			string target = to.ToFileSystemPath();
			Directory.CreateDirectory(Path.GetDirectoryName(target));
			if (File.Exists(target))
				File.Delete(target);
			File.Move(from.ToFileSystemPath(), target);
		}

		public void DeleteFile(IUrl url) {
			string path = url.ToFileSystemPath();
			if (!File.Exists(path))
				return;
			File.SetAttributes(path, FileAttributes.Normal);
			File.Delete(path);
		}

		public void DeleteFolder(IUrl url, bool recursive) {
			string path = url.ToFileSystemPath();
			if (!Directory.Exists(path))
				return;
			if (recursive)
				foreach (string f in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
					File.SetAttributes(f, FileAttributes.Normal);
			Directory.Delete(path, recursive);
		}

		/// <summary>Deletes a file or a whole folder.</summary>
		public void Delete(IUrl url) {
			if (IsFolder(url))
				DeleteFolder(url, true);
			else
				DeleteFile(url);
		}

		public bool TryDeleteFile(IUrl url) {
			try {
				DeleteFile(url);
				return true;
			} catch (Exception e) {
				Trace.WriteLine(e.Message);
				return false;
			}
		}

		public bool TryDeleteFolder(IUrl url) {
			try {
				DeleteFolder(url, true);
				return true;
			} catch (Exception e) {
				Trace.WriteLine(e.Message);
				return false;
			}
		}

		#endregion

		#region Handing to the system

		/// <summary>Hands a file or folder to the program the system opens it with.</summary>
		public void SendFile(string verb, IUrl url) {
			ProcessStartInfo psi = new ProcessStartInfo(url.ToFileSystemPath()) { UseShellExecute = true };
			if (!string.IsNullOrEmpty(verb) && verb != "default")
				psi.Verb = verb;
			Process.Start(psi);
		}

		public bool TrySendFile(IUrl url) {
			try {
				SendFile("default", url);
				return true;
			} catch (Exception e) {
				Trace.WriteLine(e.Message);
				return false;
			}
		}

		#endregion
	}
}
