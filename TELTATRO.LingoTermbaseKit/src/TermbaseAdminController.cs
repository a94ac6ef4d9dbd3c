using System;
using System.Collections.Generic;
using System.Linq;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.LingoTermbaseKit {
	/// <summary>
	/// The termbases the program refers to, kept in the settings, and the lookup of their terms.
	/// </summary>
	public class TermbaseAdminController : ITermbaseAdminController, IDisposable {
		const string ReferencedKey = "Referenced";
		const char Separator = '|';

		readonly Registry mRegistry;
		readonly Dictionary<string, Termbase> mOpen = new Dictionary<string, Termbase>();

		public TermbaseAdminController()
			: this(new Registry(Registry.Shared, "Termbases")) {
		}

		public TermbaseAdminController(Registry registry) {
			mRegistry = registry;
		}

		public UrlList Termbases {
			get { return new UrlList(mRegistry.GetString(ReferencedKey, null), Separator); }
		}

		public int Count {
			get { return Termbases.Count; }
		}

		void Save(UrlList list) {
			mRegistry.Set(ReferencedKey, list.ToString(Separator.ToString()));
		}

		/// <summary>The open termbase of a file, opened once.</summary>
		public Termbase GetTermbase(IUrl url) {
			Termbase tb;
			string key = url.ToFileSystemPath();
			if (!mOpen.TryGetValue(key, out tb))
				mOpen[key] = tb = new Termbase(url);
			return tb;
		}

		public void CreateTermbase(IUrl url) {
			if (url.DoesFileExist())
				throw new ApplicationException(string.Format("The termbase {0} exists already.", url.Name));
			GetTermbase(url);
			AddTermbase(url);
		}

		public bool AddTermbase(IUrl url) {
			if (!url.DoesFileExist())
				return false;
			UrlList list = Termbases;
			if (!list.Contains(url)) {
				list.Add(url);
				Save(list);
			}
			return true;
		}

		public void RemoveTermbase(IUrl url) {
			UrlList list = Termbases;
			list.Remove(url);
			Save(list);
			Termbase tb;
			if (mOpen.TryGetValue(url.ToFileSystemPath(), out tb)) {
				mOpen.Remove(url.ToFileSystemPath());
				tb.Dispose();
			}
		}

		/// <summary>
		/// Looks the text up in each referenced termbase that exists: the hits with the longest
		/// terms come first, and of equal ones those of the termbase referenced first.
		/// </summary>
		public IEnumerable<KeyValuePair<string, ITermbaseEntry>> SearchInTermbases(string text) {
			var results = new List<KeyValuePair<string, ITermbaseEntry>>();
			lock (mOpen) {
				foreach (IUrl url in Termbases) {
					if (url.DoesFileExist())
						results.AddRange(GetTermbase(url).Lookup(text));
				}
			}
			return results.OrderByDescending(r => r.Key.Length).ToList();
		}

		public void Dispose() {
			foreach (Termbase tb in mOpen.Values)
				tb.Dispose();
			mOpen.Clear();
		}
	}
}
