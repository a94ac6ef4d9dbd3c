using System.Windows.Forms;
using TELTATRO.XmlTextKit;

namespace TELTATRO.LingoEditorKit {
/// <summary>
/// Makes every view it adds a LingoBoxView.
/// </summary>
public class LingoBoxLayout: BoxLayout {
	public LingoBoxLayout (BoxDocument doc, BoxLayoutSettings settings) : base (doc, settings) {}

	/// <summary>
	/// The view is registered in BoxViews before it is returned.
	/// </summary>
	public override BoxView AddView () {
		var view = new LingoBoxView (this);
		BoxViews.Add (view);
		return view;
	}
} // end of class LingoBoxLayout
} // end of namespace TELTATRO.LingoEditorKit
