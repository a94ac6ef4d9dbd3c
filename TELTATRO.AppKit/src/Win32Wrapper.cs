using System.Linq;
using System.Windows.Forms;

namespace TELTATRO.AppKit {
	public static class Win32Wrapper {
		/// <summary>The innermost control of the program's windows that has the keyboard focus, or null.</summary>
		public static Control FocusedControl {
			get {
				foreach (Form form in System.Windows.Forms.Application.OpenForms) {
					if (!form.ContainsFocus)
						continue;
					Control c = form;
					Control next;
					while ((next = c.Controls.Cast<Control>().FirstOrDefault(x => x.ContainsFocus)) != null)
						c = next;
					return c;
				}
				return null;
			}
		}
	}
}
