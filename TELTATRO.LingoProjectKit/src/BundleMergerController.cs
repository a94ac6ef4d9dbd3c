using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.XliffKit;
using TranslationUnit = TELTATRO.XliffKit.TranslationUnit;

namespace TELTATRO.LingoProjectKit {
	/// <summary>
	/// Merges a completed translation bundle back into its project: in each XLIFF of the bundle
	/// that the project has, the translated units (same id and source) replace the project's; other
	/// files of the bundle replace the project's target of the same path; the translated entries of its
	/// index and concept maps come into the project's maps. Merged translations are uploaded to the
	/// translation memory when there is one. Other entries outside the Target folder are left alone.
	/// </summary>
	public class BundleMergerController : Controller {
		public BundleMergerController(LingoProject project, ITranslationMemoryController tm, IUrl completedBundle) {
			Project = project;
			TranslationMemory = tm;
			CompletedBundle = completedBundle;
			MergedFiles = new UrlList();
		}

		public LingoProject Project { get; private set; }
		public ITranslationMemoryController TranslationMemory { get; private set; }
		public IUrl CompletedBundle { get; private set; }
		public UrlList MergedFiles { get; private set; }
		public int MergedSegments { get; private set; }

		public void Process() {
			ExecContext.SetStatus(string.Format("Merging {0}...", CompletedBundle.Name));
			using (ZipArchive zip = ZipFile.OpenRead(CompletedBundle.ToFileSystemPath())) {
				ExecContext.SetProgress2(0, zip.Entries.Count);
				foreach (ZipArchiveEntry entry in zip.Entries) {
					ExecContext.ThrowOnAborted();
					ExecContext.IncProgress2(1);
					if (entry.FullName.EndsWith("/"))
						continue;
					IUrl local = new Url(Path.GetFullPath(Path.Combine(Project.BaseUrl.ToFileSystemPath(), entry.FullName.Replace('\\', '/'))));
					LingoStringMap map = IsFile(local, Project.IndexMapUrl) ? Project.IndexMap : IsFile(local, Project.ConceptMapUrl) ? Project.ConceptMap : null;
					if (map == null && !local.ToFileSystemPath().StartsWith(Project.TargetFolder.ToFileSystemPath().TrimEnd('/', '\\') + Path.DirectorySeparatorChar)) {
						ExecContext.LogStandard(string.Format("{0} is not a file of the project's translation; skipped.", entry.FullName));
						continue;
					}
					if (!local.DoesFileExist()) {
						ExecContext.LogStandard(string.Format("{0} is not in the project; skipped.", entry.FullName));
						continue;
					}
					ExecContext.SetStatus2(local.Name);
					if (map != null)
						Extracted(entry, temp => MergeMap(new LingoStringMap(temp, "Map"), map));
					else if (local.HasExtensionIn(XliffFile.ExtensionList))
						Extracted(entry, temp => MergeXliff(temp, local));
					else
						entry.ExtractToFile(local.ToFileSystemPath(), true);
					MergedFiles.Add(local);
					ExecContext.LogStandard(string.Format("Merged {0}", entry.FullName));
				}
			}
		}

		static bool IsFile(IUrl local, IUrl url) {
			return local.ToFileSystemPath() == Path.GetFullPath(url.ToFileSystemPath());
		}

		/// <summary>Hands an entry of the bundle, extracted to a temporary file, to a merge.</summary>
		static void Extracted(ZipArchiveEntry entry, Action<IUrl> merge) {
			IUrl temp = new Url(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + Path.GetExtension(entry.Name)));
			try {
				entry.ExtractToFile(temp.ToFileSystemPath(), true);
				merge(temp);
			} finally {
				FileSystem.Shared.TryDeleteFile(temp);
			}
		}

		/// <summary>The translated entries of a completed map replace those of the same key in the project's map.</summary>
		void MergeMap(LingoStringMap completed, LingoStringMap map) {
			List<object> translated = completed.Entries.Where(e => e.TargetTokenizedString.DisplayString.Length > 0).Cast<object>().ToList();
			map.CacheFromEditor(translated, 0, translated.Count);
			map.Save();
		}

		void MergeXliff(IUrl temp, IUrl local) {
			XliffFile completed = XliffFile.GetXliff(temp, Project.SourceLanguage, Project.Language);
			XliffFile current = XliffFile.GetXliff(local, Project.SourceLanguage, Project.Language);
			Dictionary<string, TranslationUnit> units = current.TranslationUnits.GroupBy(u => u.ID).ToDictionary(g => g.Key, g => g.First());
			foreach (TranslationUnit done in completed.TranslationUnits) {
				TranslationUnit unit;
				TargetState state = done.Target.State;
				if (state == TargetState.Neutral || state == TargetState.NeedsTranslation || !units.TryGetValue(done.ID, out unit))
					continue;
				if (unit.Source.Element.InnerXml != done.Source.Element.InnerXml)
					continue;
				unit.Target.Element.InnerXml = done.Target.Element.InnerXml;
				unit.Target.State = state;
				MergedSegments++;
				Upload(unit);
			}
			current.Save();
		}

		void Upload(TranslationUnit unit) {
			if (TranslationMemory == null)
				return;
			foreach (var pair in Segment.AlignSegments(unit.Source.Segments, unit.Target.Segments))
				TranslationMemory.Upload(Project.SourceLanguage, new TranslationSuggestion(pair.Key.TokenizedString, pair.Value.TokenizedString, 100), Project.Language, OverwriteMode.Default);
		}
	}
}
