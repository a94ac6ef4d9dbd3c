namespace TELTATRO.AppKit {
	/// <summary>Window message numbers the views look at.</summary>
	public static class Win32 {
		public enum WM {
			KEYDOWN = 0x0100,
			KEYUP = 0x0101,
		}
	}
}
