// Stand-in for the help authoring application whose projects Lingo translates and exports back;
// it cannot be had here, so it reports itself as not installed (no path to it is known).
using TELTATRO.CoreKit;

namespace TELTATRO.Stubs {
	public static class AuthoringApplication {
		public const string Name = "Authoring Tool";
		public const string ApplicationID = "AuthoringTool.Application";

		/// <summary>The program's path; null, as it is not installed.</summary>
		public static IUrl InstallPath {
			get { return null; }
		}
	}
}
