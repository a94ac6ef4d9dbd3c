using System;

namespace TELTATRO.AppKit {
	/// <summary>Command user-interface markers.</summary>
	public static class CmdUI {
		/// <summary>Marks a class whose command handlers update the command items.</summary>
		[AttributeUsage(AttributeTargets.Class, Inherited = true)]
		public class CmdUISinkAttribute : Attribute {
		}
	}
}
