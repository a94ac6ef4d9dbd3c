/*
 * Wraps a DbDataReader so each getter returns the given default for a NULL column of the current
 * row. Integers and strings are converted with Convert from whatever type the column holds, while
 * dates are read through the reader's GetDateTime.
 */
using System;
using System.Data.Common;

namespace TELTATRO.AppKit {
	/// <summary>Reads columns of the current row, giving the default for a NULL.</summary>
	public class DbDataReaderWrapper {
		readonly DbDataReader mReader;

		public DbDataReaderWrapper(DbDataReader reader) {
			mReader = reader;
		}

		public int GetInt(int i, int defaultValue) {
			return mReader.IsDBNull(i) ? defaultValue : Convert.ToInt32(mReader.GetValue(i));
		}

		public string GetString(int i, string defaultValue) {
			return mReader.IsDBNull(i) ? defaultValue : Convert.ToString(mReader.GetValue(i));
		}

		public DateTime GetDateTime(int i, DateTime defaultValue) {
			return mReader.IsDBNull(i) ? defaultValue : mReader.GetDateTime(i);
		}
	}
}
