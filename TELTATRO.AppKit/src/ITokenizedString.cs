using System;

namespace TELTATRO.AppKit {
	/// <summary>
	/// A segment's text with its inline tags. The same segment can be written as plain text
	/// (DisplayString), as XLIFF inline content, in the tagged form it was read from, or as TMX.
	/// Two tokenized strings are equal when their XLIFF forms are equal.
	/// </summary>
	public interface ITokenizedString {
		string DisplayString { get; }
		string XliffString { get; }
		string TaggedString { get; }
		string TmxString { get; }
		/// <summary>The text with tag places marked by ID only, so tags that differ in their code compare equal.</summary>
		string ComparisonString { get; }
		bool IsEmpty { get; }
		/// <summary>True when every closing tag closes the innermost open tag and none is left open.</summary>
		bool IsWellFormed { get; }
		/// <summary>Length of the plain text.</summary>
		int Length { get; }
		/// <summary>True when both strings hold the same tags (ID and kind), in any order.</summary>
		bool MatchesTagsWith(ITokenizedString other);
		/// <summary>The part of the plain text from start on, with the tags that stand inside it.</summary>
		ITokenizedString Substring(int start, int length);
		ITokenizedString Append(ITokenizedString other);
	}
}
