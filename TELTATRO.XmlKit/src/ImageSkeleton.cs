using System.Xml;

using TELTATRO.CoreKit;

namespace TELTATRO.XmlKit {
	/// <summary>
	/// The skeleton of a picture's XLIFF: the background image and, for each translation unit, the
	/// box its text is drawn in.
	/// &lt;ImageSkeleton background="path"&gt;&lt;Text unit="id" x y width height font size color/&gt;...
	/// </summary>
	public static class ImageSkeleton {
		public const string BackgroundAttribute = "background";

		/// <summary>Makes the picture be drawn on another image (a localized screenshot) from now on.</summary>
		public static void ReplaceBackgroundImage(this XmlDocument skeleton, IUrl image) {
			XmlNodeWrapper.SetAttributeString(skeleton.DocumentElement, BackgroundAttribute, image.ToFileSystemPath());
		}
	}
}
