using System;
using System.Collections.Generic;

namespace TELTATRO.CoreKit {
	public class StringList : List<string> {
		char mDelimiter = ';';

		public StringList() {
		}

		public StringList(char delimiter) {
			mDelimiter = delimiter;
		}

		public StringList(string list, char delimiter) : this(delimiter) {
			AddRange((list ?? "").Split(new[] { delimiter }, StringSplitOptions.RemoveEmptyEntries));
		}

		public void AddUnique(string s) {
			if (!Contains(s))
				Add(s);
		}

		public override string ToString() {
			return string.Join(mDelimiter.ToString(), this);
		}
	}

	/// <summary>
	/// Looks up the program's UI strings by id; with no translated strings installed, the default text is the string.
	/// </summary>
	public abstract class StringManager {
		public static string Get(Type owner, int id, string s) {
			return s;
		}

		public static string Get(StringList langs, Type owner, int id, string s) {
			return s;
		}

		/// <summary>The string in the source language of the program.</summary>
		public static string GetSL(Type owner, int id, string s) {
			return s;
		}
	}

	public enum ReleaseStatus {
		Alpha,
		Beta,
		RTM,
		Final
	}
}
