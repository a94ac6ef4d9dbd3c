using System;

namespace TELTATRO.CoreKit {
	/// <summary>Something whose values are read and set by path ("row/1/attribute/Status").</summary>
	public interface IPropertyHolder {
		object TryGetProperty(PropertyPath path, object defaultValue);
		void SetProperty(PropertyPath path, object value);
	}
}
