/*
 * Wraps a source string and a target string as tokenized segments and offers the pair as a
 * translation suggestion with a fixed rank. Equality, hashing and ordering all use both segments.
 */
using System;
using System.Text;
using TELTATRO.CoreKit.Persistence;
using TELTATRO.AppKit;
using TELTATRO.TextUtilitiesKit;

namespace TELTATRO.LingoTranslationDictionaryKit
{
	public class TermPair : ITranslationSuggestion
	{
		#region ITranslationSuggestion Members

		public int Rank
		{
			// Every TermPair reports the same rank, 100, whatever it contains.
			get { return 100; }
		}

		private ITokenizedString mSourceSegment;
		public ITokenizedString SourceSegment { get { return mSourceSegment; } }

		private ITokenizedString mTargetSegment;
		public ITokenizedString TargetSegment { get { return mTargetSegment; } }

		#endregion

		public TermPair()
			:
				this(String.Empty, String.Empty)
		{
			// nothing to do
		}
		public TermPair(string sourceSegment, string translatedSegment)
		{
			// Both strings are tokenized once, here; the segments have no setters, so the pair
			// cannot change afterwards.
			mSourceSegment = TokenizedString.Create(sourceSegment);
			mTargetSegment = TokenizedString.Create(translatedSegment);
		}

		public override string ToString()
		{
			StringBuilder temp = new StringBuilder();
			temp.AppendFormat("Rank: {0}, Original: [{1}], Translation: [{2}]", Rank, SourceSegment.DisplayString, TargetSegment.DisplayString);

			return temp.ToString();
		}

		public override bool Equals(object obj)
		{
			// The exact type check means a subclass instance never equals a TermPair; once it
			// passes, the cast below cannot yield null.
			if (obj == null || GetType() != obj.GetType())
			{
				return false;
			}

			ITranslationSuggestion other = obj as ITranslationSuggestion;
			return other.SourceSegment.Equals(SourceSegment) && other.TargetSegment.Equals(TargetSegment);
		}

		public override int GetHashCode()
		{
			// we would like to ensure the uniqueness; we cannot, due to the 32-bit hash codes containment.
			return SourceSegment.GetHashCode() + TargetSegment.GetHashCode();
		}

		public bool ImproveWithDictionary(string original, IDictionaryController dict)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		#region Implementation of IComparable<ITranslationSuggestion>

		public int CompareTo(ITranslationSuggestion other)
		{
			// Pairs sort by source text, and by target text only on a tie, so ("car", "Auto")
			// comes before ("car", "Wagen").
			int result_source = SourceSegment.DisplayString.CompareTo(other.SourceSegment.DisplayString);
			if (result_source == 0)
			{
				return TargetSegment.DisplayString.CompareTo(other.TargetSegment.DisplayString);
			}

			return result_source;
		}

		#endregion
	}
}
