using System.Diagnostics;
using TELTATRO.AppKit;

namespace TELTATRO.LingoMdiEditorApi
{
	/// <summary>
	/// Copy the specified markup tag from the source segment into the editing window.
	/// </summary>
	[EditCommandGroup]
	public class EditRetrieveTagCommand : Command
	{
		#region Properties
		/// <summary>
		/// DebuggerStepThrough keeps the debugger from stepping into these constant getters.
		/// </summary>
		public override string MenuTitle { [DebuggerStepThrough] get { return "Add Tags From Source"; } }
		/// <summary>
		/// Operation name handed to the command framework, distinct from the longer menu title.
		/// </summary>
		public override string OperationName { [DebuggerStepThrough] get { return "Retrieve Tag"; } }
		public override string ToolTipText { [DebuggerStepThrough] get { return "Copy the specified markup tag from the source segment into the editing window."; } }
		#endregion
	}
}
