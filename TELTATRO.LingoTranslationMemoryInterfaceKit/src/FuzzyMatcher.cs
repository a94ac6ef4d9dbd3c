using System;
using System.Text;
using System.Text.RegularExpressions;

using TELTATRO.AppKit;

namespace TELTATRO.LingoTranslationMemoryInterfaceKit {
	/// <summary>
	/// Scores how alike two segments are, as a percentage: 100 only for equal segments, else
	/// 100 less the share of the longer one that has to be edited (characters inserted, deleted
	/// or replaced; a tag counts as one character) to turn one into the other.
	/// </summary>
	public class FuzzyMatcher {
		static readonly Regex sTagPlace = new Regex("\u0001(\\d+)\u0002");

		public int MatchSegment(ITokenizedString a, ITokenizedString b) {
			if (a == null || b == null)
				return 0;
			if (a.Equals(b))
				return 100;
			string x = Flatten(a);
			string y = Flatten(b);
			int longer = Math.Max(x.Length, y.Length);
			if (longer == 0)
				return 99;
			int score = (int)Math.Floor(100.0 * (longer - EditDistance(x, y)) / longer);
			return Math.Min(score, 99);
		}

		/// <summary>The text with each tag as one character of its own, and runs of white space as one space.</summary>
		static string Flatten(ITokenizedString s) {
			string text = sTagPlace.Replace(s.ComparisonString, m => ((char)(0xE000 + int.Parse(m.Groups[1].Value) % 0x1000)).ToString());
			return Regex.Replace(text, "\\s+", " ").Trim();
		}

		static int EditDistance(string x, string y) {
			int[] prev = new int[y.Length + 1];
			int[] cur = new int[y.Length + 1];
			for (int j = 0; j <= y.Length; j++)
				prev[j] = j;
			for (int i = 1; i <= x.Length; i++) {
				cur[0] = i;
				for (int j = 1; j <= y.Length; j++) {
					int cost = x[i - 1] == y[j - 1] ? 0 : 1;
					cur[j] = Math.Min(Math.Min(cur[j - 1] + 1, prev[j] + 1), prev[j - 1] + cost);
				}
				int[] t = prev; prev = cur; cur = t;
			}
			return prev[y.Length];
		}
	}
}
