using System;
using System.Collections.Generic;
using System.Xml;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit {
	/// <summary>
	/// A store of entries (dictionary, translation memory, termbase) that an editor searches and
	/// writes back to as XML documents.
	/// </summary>
	public interface IDatabaseWrapper : IDisposable {
		void Connect();
		void Close();
		/// <summary>Removes every entry; returns how many rows went.</summary>
		int Empty();
		XmlDocument Search(string filter);
		int Upload(XmlDocument doc);
		IList<ITranslationCategory> CategoryDataSource { get; }
		ExecContext ExecContext { get; set; }
		/// <summary>The number of entries the last search found, whatever part of them it returned.</summary>
		int LastFullCount { get; set; }
		bool ComputeFullCount { get; set; }
		IUrl SourceUrl { get; }
	}

	/// <summary>One hit of a dictionary lookup.</summary>
	public interface IDictionaryTerm : IComparable<IDictionaryTerm> {
		string SourceTerm { get; set; }
		string ResultTerm { get; set; }
		string TermClass { get; set; }
		IUrl Dictionary { get; set; }
	}
}
