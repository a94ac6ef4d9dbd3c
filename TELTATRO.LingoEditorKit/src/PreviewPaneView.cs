using System;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoProjectKit;

namespace TELTATRO.LingoEditorKit {
	/// <summary>
	/// Shows a previewing editor's translated document, and its source on a second tab. The
	/// documents are shown again each time the pane is shown or refreshed, so the preview follows
	/// the translations made since.
	/// </summary>
	public class PreviewPaneView : PaneView {
		TabControl mTabs = new TabControl { Dock = DockStyle.Fill };
		Control mTargetView;
		Control mSourceView;
		ILingoPreviewingEditor mEditor;
		IUrl mUrl;

		public PreviewPaneView() {
			mTargetView = NewView();
			mSourceView = NewView();
			AddTab("Translation", mTargetView);
			AddTab("Source", mSourceView);
			Controls.Add(mTabs);
			mTabs.BringToFront();
		}

		void AddTab(string title, Control view) {
			var page = new TabPage(title);
			view.Dock = DockStyle.Fill;
			page.Controls.Add(view);
			mTabs.TabPages.Add(page);
		}

		static Control NewView() {
			if (HtmlTextView.IsBrowserAvailable)
				return new WebBrowser { AllowNavigation = false, IsWebBrowserContextMenuEnabled = false };
			return new HtmlTextView();
		}

		public void Init(ILingoPreviewingEditor editor) {
			mEditor = editor;
			OwnerEditor = editor as Editor;
		}

		/// <summary>Previews the file at url; its folder is where the documents' relative links lead.</summary>
		public void Open(IUrl url) {
			mUrl = url;
			if (Visible)
				LoadDocuments();
		}

		public override void SelectPrimary() {
			mTabs.SelectedIndex = 0;
			mTargetView.Focus();
		}

		public override void Refresh() {
			LoadDocuments();
			base.Refresh();
		}

		protected override void OnVisibleChanged(EventArgs e) {
			base.OnVisibleChanged(e);
			if (Visible)
				LoadDocuments();
		}

		void LoadDocuments() {
			if (mEditor == null || mUrl == null)
				return;
			ResetEmptyNote();
			bool image = mUrl.HasExtensionIn(LingoProject.ImageExtensionList);
			try {
				XmlDocument target = mEditor.TargetDocument;
				// The picture editor keeps a page that failed to load, empty, and hands it on again.
				if (target.DocumentElement != null || !image) {
					Show(mTargetView, target);
					Show(mSourceView, mEditor.SourceDocument);
					return;
				}
			} catch (Exception e) when (e is System.IO.IOException || e is XmlException) {
				if (!image) {
					SetEmptyNote("(no preview available: " + e.Message + ")");
					return;
				}
			}
			// Without the preview page (a template not installed) a picture is shown by itself.
			Show(mTargetView, ImagePage(mUrl));
			Show(mSourceView, null);
		}

		static XmlDocument ImagePage(IUrl image) {
			var doc = new XmlDocument();
			doc.LoadXml("<html><head/><body><img/></body></html>");
			((XmlElement)doc.DocumentElement.LastChild.FirstChild).SetAttribute("src", image.ToFileSystemPath());
			return doc;
		}

		void Show(Control view, XmlDocument doc) {
			var text = view as HtmlTextView;
			if (text != null) {
				text.ShowDocument(doc, mUrl);
				return;
			}
			var browser = (WebBrowser)view;
			if (doc == null || doc.DocumentElement == null) {
				browser.DocumentText = string.Empty;
				return;
			}
			// A copy with a base address, so that images and styles next to the file are found.
			var copy = (XmlDocument)doc.Clone();
			XmlNode head = copy.DocumentElement.SelectSingleNode("*[local-name()='head']");
			if (head != null) {
				XmlElement baseElement = copy.CreateElement("base", copy.DocumentElement.NamespaceURI);
				baseElement.SetAttribute("href", new Uri(System.IO.Path.GetFullPath(mUrl.ToFileSystemPath())).AbsoluteUri);
				head.PrependChild(baseElement);
			}
			browser.DocumentText = copy.OuterXml;
		}
	}
}
