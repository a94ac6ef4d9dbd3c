using System;

namespace TELTATRO.LingoProjectKit {
	/// <summary>Projects made from the DTP application's documents.</summary>
	public static class FrameLingoProject {
		/// <summary>The DTP documents and books whose text is translated (as MIF).</summary>
		public static string[] TranslationCandidateExtensions {
			get { return LingoProject.FrameDocumentExtensionList; }
		}
	}
}
