/*
 * Hosts one FileBrowser, built together with its list view the first time the FileBrowser property
 * is read. CreateFileBrowser and CreateFileBrowserListView can be overridden to change what is
 * built. Column widths are loaded on Reload and saved on close, under this pane's RegistryRoot.
 */
using System;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.FileBrowserKit {
	/// <summary>A pane showing a file browser.</summary>
	public class FileBrowserPaneView : PaneView {
		FileBrowser mFileBrowser;

		public FileBrowser FileBrowser {
			get {
				// Built lazily: every member except PerformClose goes through this property, so
				// any of them creates the browser.
				if (mFileBrowser == null) {
					mFileBrowser = CreateFileBrowser();
					mFileBrowser.PaneView = this;
					mFileBrowser.Dock = DockStyle.Fill;
					mFileBrowser.SetListView(CreateFileBrowserListView());
					Controls.Add(mFileBrowser);
					mFileBrowser.BringToFront();
				}
				return mFileBrowser;
			}
		}

		public virtual FileBrowser CreateFileBrowser() {
			return new FileBrowser();
		}

		public virtual FileBrowserListView CreateFileBrowserListView() {
			return new FileBrowserListView();
		}

		/// <summary>Shows the browser's folders and files anew, with the column widths last used.</summary>
		public void Reload() {
			FileBrowser.Reload();
			FileBrowser.ListView.LoadSettings(new Registry(Registry.Shared, RegistryRoot));
		}

		public override bool PerformClose() {
			// Uses the field directly, so closing a pane whose browser was never built does not
			// build one just to save its settings.
			if (mFileBrowser != null)
				mFileBrowser.ListView.SaveSettings(new Registry(Registry.Shared, RegistryRoot));
			return base.PerformClose();
		}

		public override void SelectPrimary() {
			FileBrowser.ListView.Focus();
		}

		public override IResponder GetFirstResponder() {
			return FileBrowser.GetFirstResponder();
		}
	}
}
