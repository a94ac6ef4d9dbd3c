using System;
using System.Globalization;

namespace TELTATRO.CoreKit
{
	/// <summary>Reads a number out of a loosely typed value (a cell, a command argument); the default when
	/// the value is missing or does not parse.</summary>
	public static class Value
	{
		public static int GetIntValue(this object value, int defaultValue)
		{
			return (int)GetDecimalValue(value, defaultValue);
		}

		public static decimal GetDecimalValue(object value, decimal defaultValue)
		{
			if (value == null || value is DBNull)
			{
				return defaultValue;
			}
			try
			{
				return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
			}
			catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
			{
				return defaultValue;
			}
		}
	}
}
