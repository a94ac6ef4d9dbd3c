// Stand-in for the vendor's update server, which cannot be reached from here: it names as the newest
// release of a product what the file UpdateServer/<product>.txt in the user's TorbeTra application data
// folder holds (under Mono ~/.config/TorbeTra/UpdateServer/Lingo.txt, e.g. "5.2"); without it, none.
using System.IO;

using TELTATRO.CoreKit;

namespace B3.CheckForUpdatesKit {
	public static class UpdateServer {
		/// <summary>The newest released version of the product, or null when none is known.</summary>
		public static string LatestVersion(string product) {
			string path = Path.Combine(Url.CompanyUserApplicationDataPath.ToFileSystemPath(), "UpdateServer", product + ".txt");
			return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
		}
	}
}
