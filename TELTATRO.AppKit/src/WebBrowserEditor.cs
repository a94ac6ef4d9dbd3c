using System;
using System.IO;
using System.Windows.Forms;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit {
	/// <summary>
	/// Shows a web page, starting from the url it was opened with. Each navigation, from the
	/// start page or from a link followed, goes through OnNavigating, which may cancel it. Where
	/// the system has no browser engine, the page is shown as text, links and images.
	/// </summary>
	public class WebBrowserEditor : Editor {
		WebBrowser mBrowser;
		HtmlTextView mTextView;

		public WebBrowserEditor() {
			if (HtmlTextView.IsBrowserAvailable) {
				mBrowser = new WebBrowser { Dock = DockStyle.Fill };
				mBrowser.Navigating += (s, e) => OnNavigating(e);
				Controls.Add(mBrowser);
			} else {
				mTextView = new HtmlTextView { Dock = DockStyle.Fill };
				mTextView.LinkClicked += uri => Navigate(uri);
				Controls.Add(mTextView);
			}
		}

		public bool EnableInfoBar { get; set; }
		public string HelpSystemCSHID { get; set; }

		/// <summary>The page the editor was opened with.</summary>
		public IUrl StartUpUrl { get; private set; }

		public void Open(IUrl url) {
			StartUpUrl = url;
			CurrentUrl = url;
			Navigate(new Uri(url.IsLocalFile ? Path.GetFullPath(url.ToFileSystemPath()) : url.ToString()));
		}

		/// <summary>Goes to an address unless OnNavigating cancels it.</summary>
		public void Navigate(Uri uri) {
			if (mBrowser != null) {
				mBrowser.Navigate(uri);
				return;
			}
			var e = new WebBrowserNavigatingEventArgs(uri, null);
			OnNavigating(e);
			if (e.Cancel)
				return;
			var url = new Url(uri.IsFile ? uri.LocalPath : uri.ToString());
			if (url.IsLocalFile && url.HasExtensionIn("htm;html;xhtml"))
				mTextView.ShowFile(url);
			else if (!UA.TrySendFile("open", url))
				UA.ReportWarning(string.Format("Unable to open {0}.", url.ToUIString()));
		}

		/// <summary>Called before each navigation; set e.Cancel to stay on the page.</summary>
		public virtual void OnNavigating(WebBrowserNavigatingEventArgs e) {
		}
	}
}
