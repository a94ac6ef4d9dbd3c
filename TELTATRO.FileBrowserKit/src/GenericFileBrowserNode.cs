using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.FileBrowserKit {
	/// <summary>A file or folder shown by a file browser, as a list item or a tree node.</summary>
	public class GenericFileBrowserNode {
		public IUrl Url { get; private set; }
		public FileBrowser FileBrowser { get; private set; }
		public GenericFileBrowserNode Parent { get; private set; }
		public FileBrowserListViewItem ListViewItem { get; set; }
		public TreeNode TreeNode { get; set; }
		public string Text { get; set; }

		public virtual bool IsLeaf {
			get { return !Directory.Exists(Url.ToFileSystemPath()); }
		}

		public virtual bool CanModify {
			get { return true; }
		}

		public virtual bool CanRunProperties {
			get { return true; }
		}

		public virtual string ClipboardFormat {
			get { return "file"; }
		}

		public virtual string ClipboardFormatAlt {
			get { return null; }
		}

		public virtual string ClipboardFormatAlt2 {
			get { return null; }
		}

		/// <summary>Ties the node to its browser and url, then lets it set itself up.</summary>
		public void Init(FileBrowser fileBrowser, GenericFileBrowserNode parent, IUrl url) {
			FileBrowser = fileBrowser;
			Parent = parent;
			Url = url;
			Init1();
			InitText();
		}

		protected virtual void Init1() {
		}

		protected virtual void InitText() {
			Text = Url.Name;
		}

		/// <summary>The small image beside the node; null for none.</summary>
		public Image IndicatorImage {
			get { return CreateIndicatorImage(); }
		}

		protected virtual Image CreateIndicatorImage() {
			return null;
		}

		/// <summary>Fills the node's context menu.</summary>
		public void FillContextMenu(ContextMenuStrip ms) {
			BuildContextMenu(ms);
		}

		protected virtual void BuildContextMenu(ContextMenuStrip ms) {
			new ViewOpenSelectionCommand().AddTo(FileBrowser, ms);
		}

		/// <summary>The editors a file can be opened in, by their OpenAs value ("" for the default one).</summary>
		public virtual IEnumerable<KeyValuePair<string, string>> OpenWithChoices {
			get {
				yield return new KeyValuePair<string, string>("Translation Editor", "");
				yield return new KeyValuePair<string, string>("Text Editor", "fixxml");
				yield return new KeyValuePair<string, string>("Web Viewer", "html");
				yield return new KeyValuePair<string, string>("System Program", FileBrowser.SystemOpenAs);
			}
		}

		/// <summary>Adds an "Open With" submenu of the editors the file can be opened in.</summary>
		protected void AddOpenWithMenu(ContextMenuStrip ms) {
			var menu = new ToolStripMenuItem("Open &With");
			foreach (var choice in OpenWithChoices)
				new FileOpenWithCommand().InsertAt(menu.DropDownItems.Count, FileBrowser, menu.DropDownItems, choice.Value, choice.Key);
			ms.Items.Add(menu);
		}

		public virtual void SetProperty(PropertyPath path, object value) {
		}

		/// <summary>The node's own properties: its name and location.</summary>
		public virtual object TryGetProperty(PropertyPath path, object def) {
			switch (path.TryGetAt(1)) {
				case "Name": return Text;
				case "Location": return Url.ToFileSystemPath();
			}
			return def;
		}

		/// <summary>The node as data for the clipboard or a drag, in the format asked for.</summary>
		public virtual object ProvideData(string format) {
			if (format == DataFormats.FileDrop)
				return new[] { Url.ToFileSystemPath() };
			if (format == ClipboardFormat || format == ClipboardFormatAlt || format == ClipboardFormatAlt2 || format == DataFormats.Text)
				return Url.ToString();
			return null;
		}
	}

	public class FileBrowserListViewItem : ListViewItem {
		public GenericFileBrowserNode Node {
			get { return Tag as GenericFileBrowserNode; }
		}
	}
}
