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

		public PropertyPath(char delimiter, string path) : this(delimiter, (path ?? "").Split(new[] { delimiter }, StringSplitOptions.RemoveEmptyEntries)) {
		}

		public int Count {
			get { return mParts.Length; }
		}

		public object this[int index] {
			get { return mParts[index]; }
		}

		public bool TryGetAt(int index, out object part) {
			part = index >= 0 && index < mParts.Length ? mParts[index] : null;
			return part != null;
		}

		public override string ToString() {
			return string.Join(mDelimiter.ToString(), mParts.Select(p => Convert.ToString(p, System.Globalization.CultureInfo.InvariantCulture)));
		}
	}
}
