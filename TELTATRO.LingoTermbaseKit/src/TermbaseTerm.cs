using System;
using System.Collections.Generic;

using TELTATRO.AppKit;

namespace TELTATRO.LingoTermbaseKit {
	/// <summary>A term in one language with the segment text it came from.</summary>
	public class TermbaseTerm : ITermbaseTerm {
		public TermbaseTerm(string language, string text, string context) {
			Language = language;
			Text = text;
			Context = context;
		}

		public string Language { get; private set; }
		public string Text { get; private set; }
		public string Context { get; private set; }
	}

	/// <summary>An entry of a termbase found by a lookup.</summary>
	public class TermbaseEntry : ITermbaseEntry {
		public TermbaseEntry(string id) {
			Id = id;
			Terms = new List<ITermbaseTerm>();
		}

		public string Id { get; private set; }
		public List<ITermbaseTerm> Terms { get; private set; }
	}
}
