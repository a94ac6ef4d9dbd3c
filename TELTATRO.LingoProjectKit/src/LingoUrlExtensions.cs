using System;

using TELTATRO.CoreKit;

namespace TELTATRO.LingoProjectKit {
	public static class LingoUrlExtensions {
		/// <summary>An XLIFF the project wrote for a file beside it (name.ext.xlf next to name.ext).</summary>
		public static bool IsInternalXliff(this IUrl url) {
			if (url == null || !url.HasExtensionIn(XliffGeneratorController.XliffExtension))
				return false;
			IUrl original = new Url(url.ToFolder(), url.NameWithoutExtension);
			return original.Extension.Length > 0 && original.DoesFileExist();
		}
	}
}
