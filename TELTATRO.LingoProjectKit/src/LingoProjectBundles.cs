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
	public partial class LingoProject : IDisposable {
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

		/// <summary>
		/// The segments of a project file (its target): the units of its XLIFF, the entries of an index
		/// or concept map (translated once they have a translation), else the sentences of its target
		/// topic paired with those of its source.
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
			if (target.HasExtensionIn(LingoIndexStringMap.Extension, LingoConceptStringMap.Extension) && target.DoesFileExist()) {
				foreach (LingoStringMapEntry e in new LingoStringMap(target, null).Entries)
					list.Add(new ProjectSegment { Source = e.Key, Target = e.TargetTokenizedString.DisplayString, IsTranslated = e.TargetTokenizedString.DisplayString.Length > 0 });
				return list;
			}
			IUrl source = GetSourceUrl(target);
			if (!target.HasExtensionIn(TopicExtensionList) || source == null || !source.DoesFileExist() || !target.DoesFileExist())
				return list;
			XmlDocument sourceDoc = LoadTopic(source, null, false);
			if (sourceDoc != null)
				foreach (var pair in ProjectSegmenterController.SegmentPairs(sourceDoc, LoadTopic(target, null, false))) {
					XmlNode t = pair.Value ?? pair.Key;
					list.Add(new ProjectSegment { Source = pair.Key.InnerText, Target = t.InnerText, IsTranslated = IsTranslated(t, pair.Key) });
				}
			return list;
		}

		/// <summary>A topic segment is translated once accepted, translated or reviewed (not while empty or only proposed); an alt or title text once its text is not its source's.</summary>
		public static bool IsTranslated(XmlNode segment, XmlNode source = null) {
			SegmentStatus status = LingoFile.GetStatusForSegment(segment, source ?? segment);
			return status == SegmentStatus.Finalized || status == SegmentStatus.Translated || status == SegmentStatus.Reviewed;
		}

		/// <summary>A topic, its white space kept unless told otherwise; null when it is missing or no XML (logged when there is a log).</summary>
		internal static XmlDocument LoadTopic(IUrl topic, ExecContext log = null, bool preserveWhitespace = true) {
			if (topic == null || !topic.DoesFileExist())
				return null;
			XmlDocument doc = new XmlDocument { PreserveWhitespace = preserveWhitespace };
			try {
				doc.Load(topic);
			} catch (XmlException e) {
				if (log != null)
					log.LogException(string.Format("{0}: {1}", topic.ToUIString(), e.Message));
				return null;
			}
			return doc;
		}
	
		#region Updating from a newer original

		/// <summary>The project's cache file, named after the project; made empty when there is none yet.</summary>
		public IUrl CacheUrl {
			get {
				IUrl url = BaseUrl.AddFile(Name + ".licache");
				if (!url.DoesFileExist())
					File.WriteAllText(url.ToFileSystemPath(), "<LingoCache/>");
				return url;
			}
		}

		/// <summary>The project holds no open files; nothing is left to release.</summary>
		public void Dispose() {
		}

		#endregion
	}
}
