using System;
using System.Collections.Generic;
using System.Linq;

namespace TELTATRO.CoreKit {
	public static class EnumerableExtensions {
		/// <summary>The items of first, then those of second that equal none of first.</summary>
		public static IEnumerable<T> Union<T>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, T, bool> equals) {
			List<T> result = first.ToList();
			foreach (T item in second)
				if (!result.Any(r => equals(r, item)))
					result.Add(item);
			return result;
		}
	}
}
