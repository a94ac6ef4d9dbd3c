using TELTATRO.CoreKit;
using TELTATRO.SqlKit;

namespace TELTATRO.SqlServerCompactKit {
	/// <summary>A database in a single file of its own, opened in-process (an SQLite file here).</summary>
	public class SqlServerCompactDatabaseWrapper : DatabaseWrapper {
		public SqlServerCompactDatabaseWrapper(IUrl databaseUrl)
			: base(null, databaseUrl) {
		}
	}
}
