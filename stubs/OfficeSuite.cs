// Stand-in for the office suite that converts word-processor, spreadsheet and presentation
// documents for translation; it cannot be had here, so it reports itself as not installed.
namespace TELTATRO.Stubs {
	public static class OfficeSuite {
		public static bool IsInstalled {
			get { return false; }
		}
	}
}
