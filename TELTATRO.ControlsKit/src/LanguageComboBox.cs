using System;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.XmlKit;

namespace TELTATRO.ControlsKit {
	/// <summary>
	/// A list of the languages, each a DialogItem of its code and name. A language code given as
	/// the selected item selects that language's item.
	/// </summary>
	public class LanguageComboBox : ComboBox {
		public LanguageComboBox() {
			foreach (XmlLanguage language in XmlLanguageManager.Shared)
				if (language.Code != "none")
					Items.Add(new DialogItem(language.Code, language.Language));
		}

		public new object SelectedItem {
			get { return base.SelectedItem; }
			set {
				string code = value as string;
				if (code != null) {
					foreach (DialogItem item in Items)
						if (string.Equals(item.Value as string, code, StringComparison.OrdinalIgnoreCase)) {
							base.SelectedItem = item;
							return;
						}
					base.SelectedIndex = -1;
					return;
				}
				base.SelectedItem = value;
			}
		}
	}
}
