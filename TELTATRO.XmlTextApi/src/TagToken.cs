using System;

namespace TELTATRO.XmlTextApi {
	/// <summary>Kind of an inline tag. The second names are the ones the suggestion pane uses.</summary>
	public enum TagType {
		Open,
		Close,
		/// <summary>An empty placeholder element (x).</summary>
		Empty,
		/// <summary>A placeholder that carries its native code (ph).</summary>
		Empty2,
		OpeningTag = Open,
		ClosingTag = Close,
		Standalone = Empty,
		OpeningClosingTag = Empty2
	}

	public interface ITagToken {
		TagType Type { get; }
		/// <summary>The tag as XLIFF inline markup.</summary>
		string Xliff { get; }
	}

	public interface ISubTagToken : ITagToken {
		int ID { get; }
	}

	/// <summary>One inline tag of a tokenized string; tags sort by ID.</summary>
	public class TagToken : ISubTagToken, IComparable {
		public TagToken(int id, TagType type, string xliff, string native) {
			ID = id;
			Type = type;
			Xliff = xliff;
			Native = native;
		}

		public int CompareTo(object obj) {
			ISubTagToken other = obj as ISubTagToken;
			return other == null ? 1 : ID.CompareTo(other.ID);
		}

		public int ID { get; private set; }
		public TagType Type { get; private set; }
		public string Xliff { get; private set; }
		/// <summary>The tag in the form it was read from (the native code of bpt/ept/ph/it).</summary>
		public string Native { get; private set; }
	}

	/// <summary>A selection in a segment's text: where it starts, how long it is, what it holds.</summary>
	public class GenericSelection {
		public GenericSelection(int start, int length, string text) {
			Start = start;
			Length = length;
			Text = text;
		}

		public int Start { get; private set; }
		public int Length { get; private set; }
		public string Text { get; private set; }
	}
}
