using TELTATRO.AppKit;
using TELTATRO.LingoEditorKit;

namespace TELTATRO.LingoMdiEditorKit {
	/// <summary>The Dictionary and Termbase panes: the controller opens them and makes their views.</summary>
	public partial class LingoMdiEditor {
		LingoEditorPaneViewController mPaneViewController;

		LingoEditorPaneViewController PaneViewController {
			get {
				if (mPaneViewController == null) {
					mPaneViewController = new LingoEditorPaneViewController(this);
					AddPaneLoader(mPaneViewController);
				}
				return mPaneViewController;
			}
		}
	}
}
