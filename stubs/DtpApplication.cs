// Stand-in for the DTP (desktop publishing) application that converts its documents and books
// for translation; it cannot be had here, so it reports itself as not installed.
namespace TELTATRO.Stubs {
	public static class DtpApplication {
		public static bool IsInstalled {
			get { return false; }
		}
	}
}
