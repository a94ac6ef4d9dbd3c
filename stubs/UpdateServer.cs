// Stand-in for the vendor's update server, which cannot be reached from here: it knows of no
// release, so every update check finds the running version current.
namespace B3.CheckForUpdatesKit {
	public static class UpdateServer {
		/// <summary>The newest released version of the product, or null when none is known.</summary>
		public static string LatestVersion(string product) {
			return null;
		}
	}
}
