using System;

namespace TELTATRO.LingoProjectKit {
	/// <summary>
	/// The rows of a statistics report, named as the report's tr ids: repeated segments,
	/// translated ones, then those untranslated by their best translation memory match, and the total.
	/// </summary>
	public enum StatisticsRow {
		duplicates,
		is_translated,
		is_100,
		is_95_99,
		is_85_94,
		is_75_84,
		is_50_74,
		is_0_49,
		total,
		unknown
	}
}
