/*
 * Holds program-wide settings and checks as static members, several of them fixed values.
 * CheckSqlServerCompactAvailable tests the embedded engine by opening a throwaway SQLite
 * connection. Brand lists the product variants, and Branding holds the one in use.
 */
using System;

namespace TELTATRO.AppKit {
	public static class GlobalVariables {
		public static DateTime ApplicationReleaseDate { get; set; }
		public static bool IsDitaEditingSupported { get; set; }
		/// <summary>Set by the licence check while the program runs as a trial.</summary>
		public static bool InTrial { get; set; }
		public static bool DisableDebugUI {
			get { return true; }
		}
		public static string Company {
			get { return "TorbeTra"; }
		}
		public static bool IsDotNetThreeDotFiveAvailable {
			get { return true; }
		}
		public static bool IsWindowsXpOrUp {
			get { return true; }
		}

		/// <summary>True when the embedded database engine (SQLite here) can open a database.</summary>
		public static bool CheckSqlServerCompactAvailable() {
			try {
				// An in-memory database needs no file, so only loading the engine itself can fail
				// here.
				using (var connection = new Mono.Data.Sqlite.SqliteConnection("Data Source=:memory:")) {
					connection.Open();
					return true;
				}
			} catch (Exception e) when (e is DllNotFoundException || e is TypeInitializationException || e is System.IO.FileNotFoundException || e is EntryPointNotFoundException) {
				// Only these load failures mean "unavailable"; any other exception propagates to
				// the caller.
				return false;
			}
		}
	}

	public enum Brand {
		Lingo,
		Align,
		Telnotro,
		Am2Lingo
	}

	public static class Branding {
		public static Brand Name { get; set; }
		public const Brand Am2Lingo = Brand.Am2Lingo;
	}

	public enum Dependency {
		None,
		Required
	}
}
