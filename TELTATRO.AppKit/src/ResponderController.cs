namespace TELTATRO.AppKit {
	/// <summary>Handles commands on behalf of a responder (an editor), working on that editor's panes.</summary>
	public class ResponderController {
		public ResponderController(IResponder r) {
			Responder = r;
		}

		public IResponder Responder { get; private set; }

		public Editor Editor {
			get { return Responder as Editor; }
		}

		public PaneDock PaneDock {
			get { return Editor == null ? null : Editor.PaneDock; }
		}
	}
}
