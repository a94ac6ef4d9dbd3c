using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace TELTATRO.CoreKit {
	/// <summary>What a url is: an archive, a folder, one of the system's special folders.</summary>
	public partial interface IUrl {
		bool IsFileArchive { get; }
		bool IsFolderPath { get; }
		bool IsSpecialFolder { get; }
		bool EqualsNormalizedPlain(IUrl other);
	}

	public partial class Url {
		public static readonly string[] ArchiveExtensionList = { "zip" };

		/// <summary>A new empty folder in the temporary folder, its name starting with prefix.</summary>
		public static Url GenerateTemporaryDirectory(string prefix) {
			string path = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N").Substring(0, 8));
			Directory.CreateDirectory(path);
			return new Url(path);
		}

		public bool IsFileArchive {
			get { return HasExtensionIn(ArchiveExtensionList); }
		}

		/// <summary>A folder: an existing one, or a path ending with a separator.</summary>
		public bool IsFolderPath {
			get { return mValue.EndsWith("/") || mValue.EndsWith("\\") || DoesDirectoryExist(); }
		}

		/// <summary>One of the system's folders (home, desktop, documents...), too large to walk whole.</summary>
		public bool IsSpecialFolder {
			get {
				string path = Normalized(mValue);
				return Enum.GetValues(typeof(Environment.SpecialFolder)).Cast<Environment.SpecialFolder>()
					.Select(f => Environment.GetFolderPath(f)).Any(f => f.Length > 0 && Normalized(f) == path);
			}
		}

		/// <summary>The same path, whatever its separators, trailing separator and case.</summary>
		public bool EqualsNormalizedPlain(IUrl other) {
			return other != null && Normalized(mValue) == Normalized(other.ToString());
		}

		static string Normalized(string path) {
			return path.Replace('\\', '/').TrimEnd('/').ToLowerInvariant();
		}
	}

	public static class UrlListExtensions {
		/// <summary>Adds the urls the list does not hold yet.</summary>
		public static void AppendUnique(this UrlList list, IEnumerable<IUrl> urls) {
			foreach (IUrl u in urls)
				if (!list.Contains(u))
					list.Add(u);
		}
	}

	/// <summary>An archive opened for reading.</summary>
	public interface IFilePackage : IDisposable {
		/// <summary>Writes its files into the folder, keeping their paths; none outside it.</summary>
		void Unpack(IUrl folder);
	}

	public partial class FileSystem {
		public IFilePackage OpenReadOnlyPackage(IUrl url) {
			return new ZipPackage(ZipFile.OpenRead(url.ToFileSystemPath()));
		}

		class ZipPackage : IFilePackage {
			readonly ZipArchive mZip;

			public ZipPackage(ZipArchive zip) {
				mZip = zip;
			}

			public void Unpack(IUrl folder) {
				string root = Path.GetFullPath(folder.ToFileSystemPath()).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
				foreach (ZipArchiveEntry entry in mZip.Entries) {
					string path = Path.GetFullPath(Path.Combine(root, entry.FullName.Replace('\\', '/')));
					if (!path.StartsWith(root) || entry.FullName.EndsWith("/"))
						continue;
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					entry.ExtractToFile(path, true);
				}
			}

			public void Dispose() {
				mZip.Dispose();
			}
		}
	}
}
