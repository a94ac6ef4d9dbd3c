using System;
using System.Linq;

using TELTATRO.CoreKit;
using TELTATRO.XliffKit;

namespace TELTATRO.LingoProjectKit {
	/// <summary>
	/// Applies a computed difference to the updated project's translation: the XLIFF the differ left
	/// beside each updated source becomes its target's XLIFF, the target copy is made again from the
	/// new source, and the file's segment count is brought up to date.
	/// </summary>
	public class ProjectDiffApplierController : Controller {
		public ProjectDiffApplierController(LingoProject updated) {
			Updated = updated;
		}

		public LingoProject Updated { get; private set; }

		public void ApplyDiff() {
			foreach (LingoProjectFile file in Updated.Files.Where(f => f.Source != null && f.Target != null).ToList()) {
				ExecContext.ThrowOnAborted();
				IUrl xliff = XliffFile.XliffUrlFor(file.Source);
				if (!xliff.DoesFileExist() || !file.Source.DoesFileExist())
					continue;
				ExecContext.SetStatus2(file.Source.Name);
				new CopyProjectController(Updated.SourceFolder, new[] { file.Source }, Updated.TargetFolder, Updated.Language) { ExecContext = ExecContext }.Copy();
				FileSystem.Shared.MoveFile(xliff, XliffFile.XliffUrlFor(file.Target));
				XliffFile moved = XliffFile.GetXliff(file.Target, Updated.SourceLanguage, Updated.Language);
				Updated.SetFileProperty(file.Target, "segmentCount", moved.TranslationUnits.Count());
			}
		}
	}
}
