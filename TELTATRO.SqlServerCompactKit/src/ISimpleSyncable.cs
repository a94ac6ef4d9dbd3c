using System.Xml;

namespace TELTATRO.SqlServerCompactKit {
	/// <summary>
	/// A database that another one synchronizes from: entries and change records are numbered
	/// and handed out in ranges of those numbers.
	/// </summary>
	public interface ISimpleSyncable {
		int GetLastSyncID();
		int GetLastChangeID();
		/// <summary>The entries whose SyncID lies in [firstId, lastId].</summary>
		XmlDocument Download(int firstId, int lastId);
		/// <summary>The change records whose ID lies in [firstId, lastId].</summary>
		XmlDocument DownloadChanges(int firstId, int lastId);
	}
}
