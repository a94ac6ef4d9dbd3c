using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.XliffKit;
using TELTATRO.XmlKit;

namespace TELTATRO.LingoProjectKit {
	/// <summary>
	/// One segment of a project file: its source and target text. For an XLIFF the unit's target
	/// is translated by its state; for a topic the target segment is translated once it differs
	/// from the source.
	/// </summary>
	public class ProjectSegment {
		public string Source { get; set; }
		public string Target { get; set; }
		public bool IsTranslated { get; set; }
	}

	/// <summary>What the bundle, statistics, review and export jobs need of a project.</summary>
	public partial class LingoProject {
		/// <summary>The last statistics report (XHTML) computed for the project.</summary>
		public XmlDocument Report { get; set; }

		/// <summary>Holds the bundles of the files out for translation; it exists while a bundle is out.</summary>
		public IUrl ExportingFolder {
			get { return BaseUrl.AddFolder("Exporting"); }
		}

		/// <summary>Where a new bundle is written: the exporting folder, named after the project and the time.</summary>
		public IUrl NewBundleUrl {
			get { return ExportingFolder.AddFile(string.Format("{0} {1:yyyyMMdd HHmmss}.zip", Name, DateTime.Now)); }
		}

		/// <summary>The translations of the project files, in the order of the project file.</summary>
		public IEnumerable<IUrl> TargetProjectFiles {
			get { return Files.Where(f => f.Target != null).Select(f => f.Target).ToList(); }
		}

		/// <summary>An export of several files, or of files in subfolders, is a folder; else a single file.</summary>
		public bool RequiresFolderOnExport {
			get {
				List<IUrl> targets = TargetProjectFiles.ToList();
				return targets.Count != 1 || targets[0].ToFolder().ToFileSystemPath().TrimEnd('/', '\\') != TargetFolder.ToFileSystemPath().TrimEnd('/', '\\');
			}
		}

		bool IsAuthoringProject {
			get { return TargetProjectFiles.Any(u => u.HasExtensionIn(CatapultProject.FlareExtension)); }
		}

		/// <summary>The program an export is opened in: the authoring application for its projects, else none.</summary>
		public string ExportApplicationID {
			get { return IsAuthoringProject ? TELTATRO.Stubs.AuthoringApplication.ApplicationID : null; }
		}

		public string ExportApplicationName {
			get { return IsAuthoringProject ? TELTATRO.Stubs.AuthoringApplication.Name : null; }
		}

		/// <summary>The source of a project file given by its source or target.</summary>
		public IUrl LookupSourceOf(IUrl url) {
			LingoProjectFile file = Files.FirstOrDefault(f => url.Equals(f.Target) || url.Equals(f.Source));
			return file == null ? null : file.Source;
		}

		/// <summary>
		/// The segments of a project file (its target): the units of its XLIFF, else the sentences of
		/// its target topic paired with those of its source.
		/// </summary>
		public IList<ProjectSegment> GetSegments(IUrl target) {
			List<ProjectSegment> list = new List<ProjectSegment>();
			XliffFile xliff = XliffFile.GetXliff(target, SourceLanguage, Language);
			if (xliff != null) {
				foreach (TranslationUnit tu in xliff.TranslationUnits) {
					TargetState state = tu.Target.State;
					bool translated = state != TargetState.Neutral && state != TargetState.NeedsTranslation;
					foreach (var pair in Segment.AlignSegments(tu.Source.Segments, tu.Target.Segments))
						list.Add(new ProjectSegment { Source = pair.Key.DisplayString, Target = pair.Value.DisplayString, IsTranslated = translated });
				}
				return list;
			}
			IUrl source = LookupSourceOf(target);
			if (!target.HasExtensionIn(TopicExtensionList) || source == null || !source.DoesFileExist() || !target.DoesFileExist())
				return list;
			List<string> sources = TopicSegments(source);
			List<string> targets = TopicSegments(target);
			for (int i = 0; i < sources.Count; i++) {
				string t = i < targets.Count ? targets[i] : sources[i];
				list.Add(new ProjectSegment { Source = sources[i], Target = t, IsTranslated = t != sources[i] });
			}
			return list;
		}

		static List<string> TopicSegments(IUrl topic) {
			XmlDocument doc = new XmlDocument();
			try {
				doc.Load(topic);
			} catch (XmlException) {
				return new List<string>();
			}
			return ProjectSegmenterController.Segments(doc).ToList();
		}
	}
}
