using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using TELTATRO.CoreKit;
using TELTATRO.XliffKit;
using TELTATRO.XmlKit;
using TranslationUnit = TELTATRO.XliffKit.TranslationUnit;

namespace TELTATRO.LingoProjectKit {
	/// <summary>
	/// Compares an updated project (made from a newer original, in a temporary folder) with the
	/// current one, file by file for the files the update holds anew: a unit or topic segment whose
	/// source the current project has takes its translation and state, any other is marked new
	/// (DiffStatus). The XLIFF stays beside the updated source for ProjectDiffApplierController; a
	/// topic's merged translation goes straight to the updated project's target, with its segment count.
	/// </summary>
	public class ProjectDifferController : Controller {
		public ProjectDifferController(LingoProject current, LingoProject updated) {
			Current = current;
			Updated = updated;
		}

		public LingoProject Current { get; private set; }
		public LingoProject Updated { get; private set; }

		/// <summary>The number of the current project's files with new or dropped segments.</summary>
		public int DiffFiles { get; private set; }

		public void ComputeDiff() {
			List<LingoProjectFile> files = Updated.Files.Where(f => f.Source != null && f.Target != null && f.Source.DoesFileExist()).ToList();
			ExecContext.SetProgress2(0, files.Count);
			foreach (LingoProjectFile file in files) {
				ExecContext.ThrowOnAborted();
				ExecContext.IncProgress2(1);
				ExecContext.SetStatus2(file.Source.Name);
				IUrl currentTarget = file.Target.ToReplacedPrefix(Updated.BaseUrl, Current.BaseUrl);
				bool changed;
				XliffFile xliff = XliffFile.GetXliff(file.Source, Updated.SourceLanguage, Updated.Language);
				if (xliff != null)
					changed = DiffXliff(xliff, XliffFile.GetXliff(currentTarget, Current.SourceLanguage, Current.Language));
				else if (file.Source.HasExtensionIn(LingoProject.TopicExtensionList))
					changed = DiffTopic(file, Current.GetSourceUrl(currentTarget), currentTarget);
				else
					continue;
				// A file the current project lacks is new, as the update marked it, not changed.
				if (changed && Current.CanTranslate(currentTarget)) {
					DiffFiles++;
					Updated.SetFileDiffStatus(file.Target, XmlDiffStatus.Changed);
					ExecContext.LogStandard(string.Format("{0} has changed.", file.Source.Name));
				}
			}
		}

		/// <summary>An attribute segment (an alt or title text) has nowhere to keep its mark.</summary>
		static void MarkNew(XmlNode node) {
			if (node.Attributes != null)
				XmlNodeWrapper.SetAttribute(node, XmlNodeWrapper.DiffStatusAttribute, XmlDiffStatus.New);
		}

		bool DiffXliff(XliffFile updated, XliffFile current) {
			var old = new Dictionary<string, Queue<TranslationUnit>>();
			if (current != null)
				foreach (TranslationUnit tu in current.TranslationUnits) {
					Queue<TranslationUnit> q;
					if (!old.TryGetValue(tu.Source.Element.InnerXml, out q))
						old[tu.Source.Element.InnerXml] = q = new Queue<TranslationUnit>();
					q.Enqueue(tu);
				}
			bool changed = false;
			foreach (TranslationUnit tu in updated.TranslationUnits) {
				Queue<TranslationUnit> q;
				if (old.TryGetValue(tu.Source.Element.InnerXml, out q) && q.Count > 0) {
					TranslationUnit was = q.Dequeue();
					tu.Target.Element.InnerXml = was.Target.Element.InnerXml;
					tu.Target.State = was.Target.State;
				} else {
					MarkNew(tu.Element);
					changed = true;
				}
			}
			updated.Save();
			return changed || old.Values.Any(q => q.Count > 0);
		}

		bool DiffTopic(LingoProjectFile file, IUrl currentSource, IUrl currentTarget) {
			// Each current source row's text, with the row and the target row that stands for it.
			var old = new Dictionary<string, Queue<KeyValuePair<XmlNode, XmlNode>>>();
			XmlDocument currentSourceDoc = LingoProject.LoadTopic(currentSource), currentTargetDoc = LingoProject.LoadTopic(currentTarget);
			if (currentSourceDoc != null && currentTargetDoc != null) {
				foreach (var pair in ProjectSegmenterController.SegmentPairs(currentSourceDoc, currentTargetDoc).Where(p => p.Value != null)) {
					Queue<KeyValuePair<XmlNode, XmlNode>> q;
					if (!old.TryGetValue(pair.Key.InnerText, out q))
						old[pair.Key.InnerText] = q = new Queue<KeyValuePair<XmlNode, XmlNode>>();
					q.Enqueue(pair);
				}
			}
			// A topic that is no XML is passed over, as the segmenter does; a new one comes in as it is.
			XmlDocument doc = LingoProject.LoadTopic(file.Source, ExecContext);
			if (doc == null) {
				if (!file.Target.DoesFileExist())
					FileSystem.Shared.CopyFile(file.Source, file.Target);
				return false;
			}
			if (!string.IsNullOrEmpty(Updated.Language))
				doc.DocumentElement.SetAttribute("xml:lang", Updated.Language);
			bool changed = false;
			// The sentences take their old markup in doc; the alt and title texts what they find in a copy of the updated source.
			XmlDocument source = (XmlDocument)doc.Clone();
			List<KeyValuePair<XmlNode, XmlNode>> segments = ProjectSegmenterController.SegmentPairs(source, doc);
			Updated.SetFileProperty(file.Target, "segmentCount", segments.Count);
			foreach (XmlNode segment in segments.Select(p => p.Key is XmlAttribute ? p.Key : p.Value)) {
				Queue<KeyValuePair<XmlNode, XmlNode>> q;
				if (old.TryGetValue(segment.InnerText, out q) && q.Count > 0 && AttributeRows(q.Peek().Key) == AttributeRows(segment)) {
					XmlNode was = q.Dequeue().Value;
					segment.InnerXml = was.InnerXml;
					LingoFile.SetStatusForSegment(segment, LingoFile.GetStatusForSegment(was));
				} else {
					MarkNew(segment);
					changed = true;
				}
			}
			// A segment that took its old markup holds its old alt and title texts: each takes what its own row found above,
			// its translation, or its new source text when it changed.
			foreach (var pair in ProjectSegmenterController.SegmentPairs(source, doc))
				if (pair.Key is XmlAttribute && pair.Value != null)
					pair.Value.Value = pair.Key.Value;
			doc.Save(file.Target.ToFileSystemPath());
			return changed || old.Values.Any(q => q.Count > 0);
		}

		/// <summary>The alt and title rows a segment holds: one that gains or loses any cannot keep its old markup, and is new.</summary>
		static int AttributeRows(XmlNode segment) {
			return ProjectSegmenterController.SegmentNodes(segment).Count();
		}
	}
}
