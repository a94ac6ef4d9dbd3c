using System.Collections.Generic;

using TELTATRO.AppKit;
using TELTATRO.LingoMdiEditorApi;
using TELTATRO.LingoProjectKit;
using TELTATRO.LingoTranslationMemoryInterfaceKit;
using TELTATRO.XliffKit;

namespace TELTATRO.LingoEditorKit
{
	/// <summary>Suggest and Verify of the Translate menu, for the file in this editor.</summary>
	public abstract partial class LingoEditor
	{
		protected virtual bool OnTranslationMemoryStringsCommand(CommandContext cc)
		{
			return cc.Command is ToolsSuggestStringsCommand ? OnToolsSuggestStringsCommand(cc) : OnToolsVerifyStringsCommand(cc);
		}

		/// <summary>
		/// Fills the file's segments not yet translated from the memory, as Apply TM to Project
		/// does for each file of the project, and shows them as changes to save.
		/// </summary>
		protected virtual bool OnToolsSuggestStringsCommand(CommandContext cc)
		{
			LingoXliffEditor editor = this as LingoXliffEditor;
			XliffFile xliff = editor == null ? null : editor.XliffFile;
			if (cc.InUpdate)
			{
				cc.Enabled = xliff != null && Project != null && AssureTranslationMemoryProvider() != null;
				return true;
			}
			ITranslationMemoryController tm = AssureTranslationMemoryProvider();
			if (tm == null)
			{
				cc.Aborted = true;
				return true;
			}
			var controller = new ProjectSuggestionController(Project, tm, AcceptFuzzyThreshold);
			if (controller.ApplyToXliff(xliff))
			{
				// Counted as a change, so the page is loaded from the file held here, not read again.
				Modified++;
				GoToPage(CurrentPage);
			}
			UA.ConfirmOK(string.Format("Applied {0} segments with {1} words from the translation memory", controller.ReplacedSegmentCount, controller.ReplacedWordCount));
			return true;
		}

		/// <summary>
		/// Checks the tags of each translated segment of the file as Accept does, and reports the
		/// segments whose tags do not match their source or are out of order.
		/// </summary>
		protected virtual bool OnToolsVerifyStringsCommand(CommandContext cc)
		{
			if (cc.InUpdate)
			{
				cc.Enabled = CurrentUrl != null;
				return true;
			}
			var problems = new List<string>();
			int count = 0;
			foreach (ITranslationSuggestion t in Translations)
			{
				// A segment not translated holds nothing or a copy of its source.
				if (t.TargetSegment == null || t.TargetSegment.IsEmpty || t.TargetSegment.Equals(t.SourceSegment))
					continue;
				count++;
				if (!t.SourceSegment.MatchesTagsWith(t.TargetSegment))
					problems.Add(string.Format("Segment {0}: the tags in the translation and in the original do not match.", t.Rank + 1));
				else if (!t.TargetSegment.IsWellFormed && t.SourceSegment.IsWellFormed)
					problems.Add(string.Format("Segment {0}: the tags in the translation are out of order.", t.Rank + 1));
			}
			if (problems.Count > 0)
				UA.ReportWarning(string.Join("\n", problems));
			else
				UA.ConfirmOK(string.Format("The tags of all {0} translated segments match their source.", count));
			return true;
		}
	}
}
