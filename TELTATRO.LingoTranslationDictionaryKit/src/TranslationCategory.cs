/*
 * Describes a translation category by Guid, name and description. Ordering and equality both
 * depend on the Guid alone.
 */
using System;
using System.Text;
using TELTATRO.CoreKit.Persistence;
using TELTATRO.CoreKit;
using TELTATRO.AppKit;

namespace TELTATRO.LingoTranslationDictionaryKit
{
	public class TranslationCategory : ITranslationCategory
	{
		private Guid mID;
		public Guid Id { get { return mID; } set { mID = value; } }

		private string mName;
		public string Name { get { return mName; } set { mName = value; } }

		private string mDescription;
		public string Description { get { return mDescription; } set { mDescription = value; } }

		/// <summary>
		/// Both this and the name-only constructor use Guid.Empty, so categories built that way all
		/// compare equal despite different names.
		/// </summary>
		public TranslationCategory()
			:
				this(Guid.Empty, String.Empty, String.Empty)
		{
			// nothing to do
		}
		public TranslationCategory(string name)
			:
				this(Guid.Empty, name, String.Empty)
		{
			// nothing to do
		}
		public TranslationCategory(Guid id)
			:
				this(id, String.Empty, String.Empty)
		{
			// nothing to do
		}
		public TranslationCategory(Guid id, string name, string description)
		{
			mID = id;
			mName = name;
			mDescription = description;
		}

		public override string ToString()
		{
			// The 150 is only an initial capacity; longer text still fits.
			StringBuilder temp = new StringBuilder(150);
			temp.AppendFormat("ID: {0}, Name: [{1}], Description: [{2}]", Id, Name, Description);
			return temp.ToString();
		}

		#region Implementation of IComparable<ITranslationCategory>

		public int CompareTo(ITranslationCategory other)
		{
			// Only the Guid is compared; Name and Description have no effect on sort order.
			return Id.CompareTo(other.Id);
		}

		#endregion

		#region Implementation of IEquatable<ITranslationCategory>

		public bool Equals(ITranslationCategory other)
		{
			// This overload is separate from Equals(object), which this class leaves as reference
			// equality, and GetHashCode is not tied to Id.
			return Id == other.Id;
		}

		#endregion
	}
}
