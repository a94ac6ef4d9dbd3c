using System;
using System.Drawing;
using System.IO;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit {
	/// <summary>
	/// Finds the program's images and icons. They are files below the "Resources" folder beside the
	/// program, by the anchor type's namespace; one that is not there is null.
	/// </summary>
	public class ApplicationResources {
		public static ApplicationResources Shared { get; } = new ApplicationResources();

		public ExternalImageManager ExternalImageManager {
			get { return ExternalImageManager.Shared; }
		}

		public string GetPath(Type anchor, string name) {
			return new Url("resources:" + anchor.Namespace + "/" + name).ToFileSystemPath();
		}

		public Image GetImage(Type anchor, string name) {
			return LoadImage(GetPath(anchor, name));
		}

		public Icon GetSharedIcon(Type anchor, string name) {
			string path = GetPath(anchor, name);
			return File.Exists(path) ? new Icon(path) : null;
		}

		/// <summary>Loads an image from a path or a "resources:" url; null when there is none.</summary>
		public Image LoadImage(string url) {
			string path = url == null ? null : new Url(url).ToFileSystemPath();
			if (path == null || !File.Exists(path))
				return null;
			return Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));
		}
	}
}
