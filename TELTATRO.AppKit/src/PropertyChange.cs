/*
 * Records each bag key's current value on the holder before setting the new one, so Undo can write
 * the recorded values back.
 */
using System;
using System.Collections.Generic;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit {
	/// <summary>Sets the values of a bag on a property holder; undo puts back the values it held.</summary>
	public class PropertyChange : Change {
		readonly IPropertyHolder mHolder;
		readonly PropertyBag mValues;
		readonly Dictionary<string, object> mOld = new Dictionary<string, object>();

		public PropertyChange(IPropertyHolder holder, PropertyBag values) {
			mHolder = holder;
			mValues = values;
		}

		public override void Do() {
			mOld.Clear();
			foreach (KeyValuePair<string, object> kv in (Dictionary<string, object>)mValues) {
				PropertyPath path = new PropertyPath(mValues.Delimiter, kv.Key);
				// A property with no value is recorded as null, and Undo writes that null back.
				// Clearing mOld in Do makes a redo record fresh values.
				mOld[kv.Key] = mHolder.TryGetProperty(path, null);
				mHolder.SetProperty(path, kv.Value);
			}
		}

		public override void Undo() {
			foreach (KeyValuePair<string, object> kv in mOld)
				mHolder.SetProperty(new PropertyPath(mValues.Delimiter, kv.Key), kv.Value);
		}
	}
}
