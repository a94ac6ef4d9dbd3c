using TELTATRO.AppKit;

namespace TELTATRO.SqlKit {
	/// <summary>Facts about the local database server (an in-process SQLite engine here).</summary>
	public static class SqlHelpers {
		/// <summary>The name of the local server the ".mdf" databases are opened on.</summary>
		public static string DetermineLocalExpressName() {
			return "(local)";
		}

		/// <summary>True when the local engine can open databases.</summary>
		public static bool IsSqlServerExpressAvailable() {
			return GlobalVariables.CheckSqlServerCompactAvailable();
		}
	}
}
