/*
 * Holds one dictionary hit: the searched term, its translation, a term class and the Url of the
 * dictionary it came from, and orders hits by the translation.
 */
using System;
using System.Text;
using System.Collections.Generic;
using TELTATRO.CoreKit;
using TELTATRO.AppKit;

namespace TELTATRO.LingoTranslationDictionaryKit
{
	public class DictionaryTerm : IDictionaryTerm
	{
		#region IDictionaryTerm Members

		private string mLeftTerm;
		/// <summary>
		/// SourceTerm and ResultTerm are stored in mLeftTerm and mRightTerm, mirroring the
		/// manager's left and right languages.
		/// </summary>
		public string SourceTerm { get { return mLeftTerm; } set { mLeftTerm = value; } }

		private string mRightTerm;
		public string ResultTerm { get { return mRightTerm; } set { mRightTerm = value; } }

		private string mTermClass;
		public string TermClass { get { return mTermClass; } set { mTermClass = value; } }

		private IUrl mDictionary;
		public IUrl Dictionary { get { return mDictionary; } set { mDictionary = value; } }

		#endregion

		public DictionaryTerm()
			:
				this(null, null, null, null)
		{
			// nothing to do here
		}
		/// <summary>
		/// A single string becomes ResultTerm; SourceTerm, TermClass and Dictionary stay null.
		/// </summary>
		public DictionaryTerm(string term)
			:
				this(null, term, null, null)
		{
			// nothing to do here
		}
		public DictionaryTerm(string searchTerm, string term, string termClass, IUrl dic)
		{
			mLeftTerm = searchTerm;
			mRightTerm = term;
			mTermClass = termClass;
			mDictionary = dic;
		}

		public override string ToString()
		{
			StringBuilder temp = new StringBuilder();
			// SourceTerm is left out of the text.
			temp.AppendFormat("Term: {0}, TermClass: [{1}], Dictionary: [{2}]", ResultTerm, TermClass, Dictionary);
			return temp.ToString();
		}

		#region Implementation of IComparable<IDictionaryTerm>

		public int CompareTo(IDictionaryTerm other)
		{
			// Sorting uses only ResultTerm with the culture-sensitive string comparison; the other
			// three fields are ignored.
			return mRightTerm.CompareTo(other.ResultTerm);
		}

		#endregion
	}
}
