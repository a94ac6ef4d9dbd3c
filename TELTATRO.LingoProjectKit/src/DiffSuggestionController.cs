/*
 * Walks every file the project collects, as XLIFF or as a topic. For each segment whose diff
 * status is New and that is still untranslated, it asks the memory for suggestions and writes the
 * best one when its rank reaches Threshold. XLIFF targets are then marked Translated, and topic
 * segments get Exact status. A file is saved only if something in it changed, SuggestedSegments
 * counts the writes over all files, and an abort is checked once per file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.TextUtilitiesKit;
using TELTATRO.XliffKit;
using TELTATRO.XmlKit;
using TranslationUnit = TELTATRO.XliffKit.TranslationUnit;

namespace TELTATRO.LingoProjectKit {
	/// <summary>
	/// After an update, fills the segments the update marked new and that are not translated with
	/// the translation memory's best match, when it ranks at or above the threshold.
	/// </summary>
	public class DiffSuggestionController : Controller {
		public DiffSuggestionController(LingoProject project, ITranslationMemoryController tm, int threshold) {
			Project = project;
			TranslationMemory = tm;
			Threshold = threshold;
		}

		public LingoProject Project { get; private set; }
		public ITranslationMemoryController TranslationMemory { get; private set; }
		public int Threshold { get; private set; }

		/// <summary>The number of segments filled.</summary>
		public int SuggestedSegments { get; private set; }

		static bool IsNew(XmlNode node) {
			return XmlNodeWrapper.GetDiffStatus(node) == XmlDiffStatus.New;
		}

		ITokenizedString Lookup(ITokenizedString source) {
			IList<ITranslationSuggestion> found = TranslationMemory.Suggest(Project.SourceLanguage, source, Project.Language);
			// The highest rank wins, and a null or empty result gives null; for example, ranks 70
			// and 85 with threshold 80 give the 85 match, and with threshold 90 give nothing.
			ITranslationSuggestion best = found == null ? null : found.OrderByDescending(s => s.Rank).FirstOrDefault();
			return best != null && best.Rank >= Threshold ? best.TargetSegment : null;
		}

		public void Process() {
			// The file list is copied to a list before any file is rewritten.
			foreach (IUrl target in Project.CollectFiles().ToList()) {
				ExecContext.ThrowOnAborted();
				XliffFile xliff = XliffFile.GetXliff(target, Project.SourceLanguage, Project.Language);
				if (xliff != null) {
					bool changed = false;
					foreach (TranslationUnit tu in xliff.TranslationUnits.Where(u => IsNew(u.Element))) {
						TargetState state = tu.Target.State;
						// Only Neutral or NeedsTranslation targets are filled; every other state
						// is left as it is.
						if (state != TargetState.Neutral && state != TargetState.NeedsTranslation)
							continue;
						ITokenizedString translation = Lookup(TokenizedString.CreateFromXliff(tu.Source.Element.InnerXml));
						if (translation == null)
							continue;
						tu.Target.Element.InnerXml = translation.XliffString;
						tu.Target.State = TargetState.Translated;
						SuggestedSegments++;
						changed = true;
					}
					if (changed)
						xliff.Save();
				} else if (target.HasExtensionIn(LingoProject.TopicExtensionList) && target.DoesFileExist()) {
					XmlDocument doc = LingoProject.LoadTopic(target, ExecContext);
					if (doc == null)
						continue;
					bool changed = false;
					// The matches are taken up front because the loop rewrites each segment's
					// content.
					foreach (XmlNode segment in ProjectSegmenterController.SegmentNodes(doc).Where(n => IsNew(n) && !LingoProject.IsTranslated(n)).ToList()) {
						ITokenizedString translation = Lookup(TokenizedString.CreateFromTagged(segment.InnerXml));
						if (translation == null)
							continue;
						segment.InnerXml = translation.TaggedString;
						LingoFile.SetStatusForSegment(segment, SegmentStatus.Exact);
						SuggestedSegments++;
						changed = true;
					}
					if (changed)
						doc.Save(target.ToFileSystemPath());
				}
			}
			ExecContext.LogStandard(string.Format("The translation memory filled {0} new segments.", SuggestedSegments));
		}
	}
}
