using System;
using System.Text.RegularExpressions;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit {
	/// <summary>What to find (and what to put in its place).</summary>
	public class FindAndReplaceContext {
		public string Phrase { get; set; }
		public string ReplacePhrase { get; set; }
		public bool MatchCase { get; set; }
		/// <summary>A pattern to find instead of the phrase.</summary>
		public Regex Regex { get; set; }
		public bool FindingInFiles { get; set; }
		/// <summary>The hits of a find in files: a url of the file for each, its Tag the FindSelection.</summary>
		public UrlList Results { get; } = new UrlList();

		/// <summary>The pattern the phrase (or the regex) stands for.</summary>
		public Regex Pattern {
			get {
				if (Regex != null)
					return Regex;
				return new Regex(Regex.Escape(Phrase ?? string.Empty), MatchCase ? RegexOptions.None : RegexOptions.IgnoreCase);
			}
		}
	}

	/// <summary>Where a match lies: FromPath names the part (and row, column), FromOffset and Length the text.</summary>
	public class NodeRange {
		public int[] FromPath { get; set; }
		public int FromOffset { get; set; }
		public int Length { get; set; }
	}

	public class FindSelection {
		public FindSelection(NodeRange range) {
			NodeRange = range;
		}

		public NodeRange NodeRange { get; private set; }
		public bool CanReplace { get; set; }

		public FindSelection Clone() {
			return new FindSelection(new NodeRange { FromPath = (int[])NodeRange.FromPath.Clone(), FromOffset = NodeRange.FromOffset, Length = NodeRange.Length }) { CanReplace = CanReplace };
		}
	}

	/// <summary>Something the find and replace pane can search in.</summary>
	public interface IFindAndReplaceable {
		FindSelection Find(FindAndReplaceContext fc);
		void Replace(FindAndReplaceContext fc);
		int ReplaceAll(FindAndReplaceContext fc);
		FindSelection GetCurrentFindSelection();
		void ClearCurrentFindSelection();
		void SetStartFindSelection();
		IFindAndReplaceable NextFindAndReplaceable { get; set; }
	}

	/// <summary>What the find and replace pane searches in: the part the user last worked in.</summary>
	public static class FindAndReplacePaneViews {
		public static IFindAndReplaceable CurrentFindAndReplaceable { get; set; }
	}

	/// <summary>A view whose word at the caret the dictionary pane reads and replaces.</summary>
	public interface ICurrentWordContext {
		string CurrentWord { get; set; }
		bool ReadOnly { get; }
	}

	/// <summary>Told when the main window brings its items up to date.</summary>
	public interface IUIUpdateConsumer {
		void InitiateUpdate();
	}

	/// <summary>A pane asked before a contained editor closes; false keeps the editor open.</summary>
	public interface IEditorWillCloseConsumer {
		bool EditorWillClose(Editor ed);
	}
}
