using System;
using System.IO;

namespace TELTATRO.CoreKit {
	/// <summary>Url helpers for moving paths between folders.</summary>
	public static class UrlExtensions {
		/// <summary>True when the url is the folder itself or lies below it.</summary>
		public static bool IsPrefixOf(this IUrl folder, IUrl url) {
			if (folder == null || url == null)
				return false;
			string prefix = folder.ToFileSystemPath().TrimEnd('/', '\\');
			string path = url.ToFileSystemPath();
			return path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
				&& (path.Length == prefix.Length || path[prefix.Length] == '/' || path[prefix.Length] == '\\');
		}

		/// <summary>The same path below another folder: oldPrefix/a/b becomes newPrefix/a/b; other urls stay.</summary>
		public static IUrl ToReplacedPrefix(this IUrl url, IUrl oldPrefix, IUrl newPrefix) {
			string path = url.ToFileSystemPath();
			string old = oldPrefix.ToFileSystemPath().TrimEnd('/', '\\');
			if (path.Length > old.Length && path.StartsWith(old, StringComparison.OrdinalIgnoreCase)
				&& (path[old.Length] == '/' || path[old.Length] == '\\'))
				return new Url(Path.Combine(newPrefix.ToFileSystemPath(), path.Substring(old.Length + 1)));
			if (string.Equals(path.TrimEnd('/', '\\'), old, StringComparison.OrdinalIgnoreCase))
				return newPrefix.Clone();
			return url;
		}

		/// <summary>The file's last write time; null when it does not exist.</summary>
		public static DateTime? TryGetLastWriteTime(this IUrl url) {
			string path = url == null ? null : url.ToFileSystemPath();
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
				return null;
			return File.GetLastWriteTimeUtc(path);
		}
	}
}
