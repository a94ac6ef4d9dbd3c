using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Xml;

using Mono.Data.Sqlite;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.SqlKit {
	/// <summary>
	/// A connection to one database file, which the program's stores (dictionaries, translation
	/// memories, termbases) query through. Written for SQL Server Express and SQL Server Compact;
	/// here every store is an SQLite file, reached through Mono.Data.Sqlite. Throughout, GUIDs
	/// are stored as text ("D" format, lower case), dates as ISO-8601 text and booleans as 0/1.
	/// </summary>
	public class DatabaseWrapper : IDatabaseWrapper {
		SqliteConnection mConnection;

		/// <summary>A database file on a server; the server name is kept, the file opened in-process.</summary>
		public DatabaseWrapper(string serverName, IUrl databaseUrl) {
			ServerName = serverName;
			SourceUrl = databaseUrl;
			MaxSearchCount = 1000;
		}

		public string ServerName { get; private set; }
		public string User { get; set; }
		/// <summary>Kept for the caller; the SQLite files are not encrypted.</summary>
		public string Password { get; set; }
		public int MaxSearchCount { get; set; }

		/// <summary>The database file.</summary>
		public IUrl SourceUrl { get; set; }
		public ExecContext ExecContext { get; set; }
		public int LastFullCount { get; set; }
		public bool ComputeFullCount { get; set; }

		/// <summary>
		/// Statements that make the tables of a new database: run by Connect when the file does
		/// not exist yet.
		/// </summary>
		public string Schema { get; set; }

		public DbConnection Connection {
			get { return mConnection; }
		}

		/// <summary>Opens the database, creating it with Schema when it is new; does nothing when open.</summary>
		public virtual void Connect() {
			if (mConnection != null && mConnection.State == ConnectionState.Open)
				return;
			string path = SourceUrl.ToFileSystemPath();
			bool isNew = !File.Exists(path);
			if (isNew && Schema == null)
				throw new ApplicationException(string.Format("The database {0} does not exist.", path));
			if (isNew)
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			mConnection = new SqliteConnection(ConnectionString(path));
			mConnection.Open();
			if (isNew) {
				using (DbTransaction transaction = mConnection.BeginTransaction())
				using (DbCommand command = CreateCommand(Schema, mConnection)) {
					command.ExecuteNonQuery();
					transaction.Commit();
				}
			}
		}

		static string ConnectionString(string path) {
			var builder = new SqliteConnectionStringBuilder();
			builder.DataSource = path;
			builder.Version = 3;
			builder.BinaryGUID = false;
			builder.DateTimeFormat = SQLiteDateFormats.ISO8601;
			return builder.ToString();
		}

		public virtual void Close() {
			if (mConnection != null) {
				mConnection.Close();
				mConnection.Dispose();
				mConnection = null;
			}
		}

		/// <summary>Deletes the rows of every table; returns how many rows were deleted.</summary>
		public virtual int Empty() {
			var tables = new List<string>();
			using (DbCommand command = CreateCommand("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'", Connection))
			using (DbDataReader reader = command.ExecuteReader()) {
				while (reader.Read())
					tables.Add(reader.GetString(0));
			}
			int count = 0;
			using (DbTransaction transaction = mConnection.BeginTransaction()) {
				foreach (string table in tables) {
					using (DbCommand command = CreateCommand("DELETE FROM [" + table.Replace("]", "]]") + "]", Connection))
						count += command.ExecuteNonQuery();
				}
				transaction.Commit();
			}
			return count;
		}

		/// <summary>Stores answer searches themselves: the plain database has no entries to search.</summary>
		public virtual XmlDocument Search(string filter) {
			throw new NotSupportedException("A plain database has no entries to search; its store searches it.");
		}

		public virtual int Upload(XmlDocument doc) {
			throw new NotSupportedException("A plain database has no entries to upload to; its store writes them.");
		}

		public virtual IList<ITranslationCategory> CategoryDataSource {
			get { return new List<ITranslationCategory>(); }
		}

		public DbCommand CreateCommand() {
			return new SqliteCommand(mConnection);
		}

		public DbCommand CreateCommand(string commandText, DbConnection connection) {
			return new SqliteCommand(commandText, (SqliteConnection)connection);
		}

		/// <summary>Adds a parameter; the name may come with or without '@', and null stands for NULL.</summary>
		public void AddWithValue(DbCommand command, string name, object value) {
			DbParameter parameter = command.CreateParameter();
			parameter.ParameterName = name.StartsWith("@") ? name : "@" + name;
			parameter.Value = value ?? DBNull.Value;
			command.Parameters.Add(parameter);
		}

		public DbDataAdapter CreateAdapter(DbCommand command) {
			return new SqliteDataAdapter((SqliteCommand)command);
		}

		public void Dispose() {
			Close();
		}
	}
}
