/*
 * Renders an XHTML file as a top-down stack of wrapping LinkLabel blocks and PictureBoxes.
 * ShowFile parses the file as XML; when parsing fails, it shows the text with its tags stripped.
 * ShowDocument walks the body recursively. Walk appends collapsed text to the current block
 * (mBlock), and block elements and images close that block so the next text starts a new label.
 * Anchors record their character ranges in the label's Tag list, and those ranges become the
 * label's Links after the walk. A click resolves the href against mBase and raises LinkClicked.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.CoreKit;

namespace TELTATRO.AppKit {
	/// <summary>
	/// Shows an (X)HTML page as text, links and images, where the system has no browser engine
	/// (Mono's WebBrowser renders nothing). A link clicked raises LinkClicked with its address.
	/// </summary>
	internal class HtmlTextView : FlowLayoutPanel {
		/// <summary>
		/// Entering or leaving any of these ends the current label, so a br also starts a new
		/// label.
		/// </summary>
		static readonly string[] BlockElements = { "p", "div", "h1", "h2", "h3", "h4", "h5", "h6", "li", "tr", "table", "title", "br", "pre", "dt", "dd", "caption", "blockquote" };

		/// <summary>
		/// The label text is appended to; null makes the next Append create one.
		/// </summary>
		LinkLabel mBlock;
		/// <summary>
		/// Set by ShowDocument; relative hrefs and img srcs resolve against it.
		/// </summary>
		IUrl mBase;

		public HtmlTextView() {
			FlowDirection = FlowDirection.TopDown;
			WrapContents = false;
			AutoScroll = true;
			BackColor = SystemColors.Window;
			Padding = new Padding(8);
		}

		/// <summary>The address a link points at, made absolute against the page shown.</summary>
		public event Action<Uri> LinkClicked;

		/// <summary>Only true browser engines render; Mono's WebBrowser does not.</summary>
		public static bool IsBrowserAvailable {
			get { return Type.GetType("Mono.Runtime") == null; }
		}

		public void ShowFile(IUrl url) {
			string text = url.DoesFileExist() ? File.ReadAllText(url.ToFileSystemPath()) : string.Empty;
			XmlDocument doc = new XmlDocument { XmlResolver = null };
			try {
				LoadText(doc, text);
			} catch (XmlException) {
				// Not XHTML: show the text without its tags.
				ShowText(Regex.Replace(Regex.Replace(text, "<[^>]*>", " "), @"[ \t]+", " "));
				return;
			}
			ShowDocument(doc, url);
		}

		static void LoadText(XmlDocument doc, string text) {
			var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
			using (XmlReader reader = XmlReader.Create(new StringReader(text), settings))
				doc.Load(reader);
		}

		public void ShowText(string text) {
			Clear();
			NewBlock().Text = text;
		}

		/// <summary>Lays the page out again: a block of text per block element, an image per img.</summary>
		public void ShowDocument(XmlDocument doc, IUrl baseUrl) {
			Clear();
			mBase = baseUrl;
			if (doc == null || doc.DocumentElement == null)
				return;
			// Matching by local name finds the body in namespaced XHTML; without a body, the whole
			// root is walked.
			XmlNode body = doc.DocumentElement.SelectSingleNode("*[local-name()='body']") ?? doc.DocumentElement;
			SuspendLayout();
			Walk(body);
			// Links are set once each block's text is complete.
			foreach (LinkLabel l in Controls.OfType<LinkLabel>()) {
				var links = (System.Collections.Generic.List<LinkLabel.Link>)l.Tag;
				// A new LinkLabel's link area covers all its text, so it is cleared before only
				// the anchor ranges are added.
				l.Links.Clear();
				foreach (LinkLabel.Link link in links)
					l.Links.Add(link);
			}
			ResumeLayout();
		}

		void Clear() {
			// Disposing a control removes it from Controls, so the loop runs over a copy; the
			// images were created here, so they are disposed here.
			foreach (Control c in Controls.Cast<Control>().ToList()) {
				var picture = c as PictureBox;
				if (picture != null && picture.Image != null)
					picture.Image.Dispose();
				c.Dispose();
			}
			Controls.Clear();
			mBlock = null;
		}

		LinkLabel NewBlock() {
			// Width is the client width minus 30, but at least 200; height 0 means no limit, so
			// text wraps. Tag collects the block's pending links.
			mBlock = new LinkLabel { AutoSize = true, MaximumSize = new Size(Math.Max(200, ClientSize.Width - 30), 0), Margin = new Padding(0, 0, 0, 6), LinkBehavior = LinkBehavior.HoverUnderline, Tag = new System.Collections.Generic.List<LinkLabel.Link>() };
			mBlock.LinkClicked += OnLinkClicked;
			Controls.Add(mBlock);
			return mBlock;
		}

		void Walk(XmlNode node) {
			foreach (XmlNode child in node.ChildNodes) {
				if (child is XmlText || child is XmlWhitespace || child is XmlSignificantWhitespace || child is XmlCDataSection) {
					string s = Regex.Replace(child.Value, @"\s+", " ");
					// Whitespace-only text is kept only as one separator inside a non-empty block:
					// "a", "\n  ", "b" gives "a b".
					if (s.Trim().Length > 0 || (mBlock != null && mBlock.Text.Length > 0 && s.Length > 0))
						Append(s);
					continue;
				}
				var e = child as XmlElement;
				if (e == null)
					continue;
				string name = e.LocalName.ToLowerInvariant();
				if (name == "script" || name == "style" || name == "head")
					continue;
				if (name == "img") {
					AddImage(e);
					continue;
				}
				// Table cells become tab-separated text in their row's block.
				if (name == "td" || name == "th")
					Append("\t");
				bool block = BlockElements.Contains(name);
				if (block)
					mBlock = null;
				if (name == "a" && e.HasAttribute("href")) {
					// Example: a block holding "See " and an anchor with the text "here" give
					// Link(4, 4, href); an empty anchor adds no link.
					int start = Current.Text.Length;
					Walk(e);
					int length = Current.Text.Length - start;
					if (length > 0)
						((System.Collections.Generic.List<LinkLabel.Link>)Current.Tag).Add(new LinkLabel.Link(start, length, e.GetAttribute("href")));
				} else {
					Walk(e);
				}
				if (block)
					mBlock = null;
			}
		}

		LinkLabel Current {
			get { return mBlock ?? NewBlock(); }
		}

		void Append(string s) {
			LinkLabel block = Current;
			if (block.Text.Length == 0)
				s = s.TrimStart();
			block.Text += s;
		}

		void AddImage(XmlElement img) {
			// An image ends the current block, so the text before it and the text after it land in
			// separate labels.
			mBlock = null;
			Uri uri = Resolve(img.GetAttribute("src"));
			if (uri == null || !uri.IsFile || !File.Exists(uri.LocalPath)) {
				if (img.HasAttribute("alt"))
					Append("[" + img.GetAttribute("alt") + "]");
				mBlock = null;
				return;
			}
			Image image;
			try {
				// Read through a copy so the file stays free to be written again.
				image = Image.FromStream(new MemoryStream(File.ReadAllBytes(uri.LocalPath)));
			} catch (ArgumentException) {
				// Files that are not readable images are skipped without a message.
				return;
			}
			Controls.Add(new PictureBox { Image = image, SizeMode = PictureBoxSizeMode.AutoSize, Tag = uri });
		}

		/// <summary>An address of the page made absolute; null when it cannot be read.</summary>
		public Uri Resolve(string href) {
			if (string.IsNullOrEmpty(href))
				return null;
			Uri uri;
			if (Path.IsPathRooted(href) && File.Exists(href))
				return new Uri(href);
			if (Uri.TryCreate(href, UriKind.Absolute, out uri))
				return uri;
			if (mBase != null && mBase.IsLocalFile && Uri.TryCreate(new Uri(mBase.ToFileSystemPath()), href, out uri))
				return uri;
			return null;
		}

		void OnLinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			// LinkData is the href string stored by Walk.
			Uri uri = Resolve(e.Link.LinkData as string);
			if (uri != null && LinkClicked != null)
				LinkClicked(uri);
		}

		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
			// Re-wraps every label to the new width.
			foreach (LinkLabel l in Controls.OfType<LinkLabel>())
				l.MaximumSize = new Size(Math.Max(200, ClientSize.Width - 30), 0);
		}
	}
}
