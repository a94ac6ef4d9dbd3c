using System;
using System.IO;

using TELTATRO.CoreKit;

namespace TELTATRO.LingoProjectKit {
	/// <summary>What an update from a newer original asks of its files.</summary>
	public static class LingoUrlDiffExtensions {
		/// <summary>Topics carry index keywords and concepts.</summary>
		public static bool CouldHaveKeywordsOrConcepts(this IUrl url) {
			return url.HasExtensionIn(LingoProject.TopicExtensionList);
		}

		/// <summary>A MIF file that holds a book (its components), not a document.</summary>
		public static bool IsMifBook(this IUrl url) {
			if (!url.HasExtensionIn("mif") || !url.DoesFileExist())
				return false;
			using (StreamReader reader = new StreamReader(url.ToFileSystemPath())) {
				for (string line; (line = reader.ReadLine()) != null;)
					if (line.TrimStart().StartsWith("<BookComponent"))
						return true;
			}
			return false;
		}
	}
}
