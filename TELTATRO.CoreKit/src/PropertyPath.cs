/*
 * Holds a path as an array of parts, built either from objects or by splitting text on a
 * delimiter. Parts are handed back as invariant-culture text, and ToString joins them with the
 * same delimiter.
 */
using System;
using System.Linq;

namespace TELTATRO.CoreKit {
	/// <summary>A path of names and indexes ("row/1/attribute/Source") into a property bag.</summary>
	public class PropertyPath {
		readonly char mDelimiter;
		readonly object[] mParts;

		public PropertyPath(char delimiter, object[] parts) {
			mDelimiter = delimiter;
			mParts = parts ?? new object[0];
		}

		public PropertyPath(params object[] parts) : this('/', parts) {
		}

		/// <summary>
		/// Empty entries are dropped, so "prop//Name/" split on '/' gives the two parts prop and
		/// Name. A null path gives no parts.
		/// </summary>
		public PropertyPath(char delimiter, string path) : this(delimiter, (path ?? "").Split(new[] { delimiter }, StringSplitOptions.RemoveEmptyEntries)) {
		}

		public int Count {
			get { return mParts.Length; }
		}

		public string this[int index] {
			get { return Convert.ToString(mParts[index], System.Globalization.CultureInfo.InvariantCulture); }
		}

		/// <summary>The part at index as text; null when the path is shorter.</summary>
		public string TryGetAt(int index) {
			object part;
			return TryGetAt(index, out part) ? Convert.ToString(part, System.Globalization.CultureInfo.InvariantCulture) : null;
		}

		public bool TryGetAt(int index, out object part) {
			// An out-of-range index gives null instead of an exception. As a result, a null part
			// and a path that is too short both return false.
			part = index >= 0 && index < mParts.Length ? mParts[index] : null;
			return part != null;
		}

		public override string ToString() {
			return string.Join(mDelimiter.ToString(), mParts.Select(p => Convert.ToString(p, System.Globalization.CultureInfo.InvariantCulture)));
		}
	}
}
