using System;
using System.Collections.Generic;

namespace TELTATRO.CoreKit {
	/// <summary>
	/// Values by path ("attribute_Name", "row/1/attribute/Source"), as the dialogs keep what their
	/// controls hold.
	/// </summary>
	public class PropertyBag : Dictionary<string, object> {
		public PropertyBag() : this('/') {
		}

		public PropertyBag(char delimiter) {
			Delimiter = delimiter;
		}

		public char Delimiter { get; private set; }

		public new object this[string key] {
			get {
				object v;
				return TryGetValue(key, out v) ? v : null;
			}
			set { base[key] = value; }
		}

		public object this[PropertyPath path] {
			get { return this[path.ToString()]; }
			set { this[path.ToString()] = value; }
		}

		public string GetString(string key) {
			return GetString(key, null);
		}

		/// <summary>The paths of the values, split at the delimiter.</summary>
		/// <summary>The paths of the values; a control's name "attribute_X" is the path attribute/X.</summary>
		public new IEnumerator<PropertyPath> GetEnumerator() {
			foreach (string key in Keys)
				yield return new PropertyPath(Delimiter, key.StartsWith("attribute_") ? "attribute" + Delimiter + key.Substring(10) : key);
		}

		public string GetString(PropertyPath path) {
			string key = path.ToString();
			if (!ContainsKey(key) && path.Count == 2 && path[0] == "attribute")
				key = "attribute_" + path[1];
			return GetString(key, null);
		}

		public string GetString(string key, string defaultValue) {
			object v = this[key];
			return v == null ? defaultValue : v.ToString();
		}

		public bool GetBoolean(string key, bool defaultValue) {
			object v = this[key];
			if (v is bool)
				return (bool)v;
			bool b;
			return v != null && bool.TryParse(v.ToString(), out b) ? b : defaultValue;
		}
	}
}
