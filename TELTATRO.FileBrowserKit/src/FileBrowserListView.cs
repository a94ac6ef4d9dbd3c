/*
 * Lists, one row per file, the files below the browser's RootUrl that its MatchesPattern accepts,
 * each row tagged with a node the browser creates. Context menus and the rename command work on
 * the selected row's node, and column widths are stored by column name. Rename is an in-place
 * label edit that moves the file on disk and then reloads the list. Commands it does not handle
 * pass on to its FileBrowser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.FileBrowserKit {
	/// <summary>The files of a file browser, one row each: name and folder.</summary>
	public class FileBrowserListView : ListView, IResponder {
		public FileBrowserListView() {
			View = View.Details;
			FullRowSelect = true;
			HideSelection = false;
			Dock = DockStyle.Fill;
			AfterLabelEdit += OnAfterLabelEdit;
		}

		public FileBrowser FileBrowser { get; set; }

		public GenericFileBrowserNode SelectedFileBrowserNode {
			// Only the first selected row is returned; any others are ignored here.
			get { return SelectedItems.Count == 0 ? null : SelectedItems[0].Tag as GenericFileBrowserNode; }
		}

		public IEnumerable<GenericFileBrowserNode> SelectedFileBrowserNodes {
			get { return SelectedItems.Cast<ListViewItem>().Select(i => i.Tag as GenericFileBrowserNode).Where(n => n != null).ToList(); }
		}

		/// <summary>Lists the files of the browser's folder.</summary>
		public virtual void LoadFiles() {
			BeginUpdate();
			Items.Clear();
			if (FileBrowser != null && FileBrowser.RootUrl != null && Directory.Exists(FileBrowser.RootUrl.ToFileSystemPath())) {
				// Collects every file below the root that is not hidden, using "*" for all. The
				// browser then filters them by the folder chosen in the tree and by its pattern.
				foreach (IUrl u in FileSystem.Shared.CollectFiles(FileBrowser.RootUrl, "*", FileTreeOperation.SkipHidden).Where(FileBrowser.MatchesPattern)) {
					var n = FileBrowser.CreateFileBrowserNode(null, u, false);
					var li = new FileBrowserListViewItem { Tag = n, Text = n.Text };
					// The node keeps its row so that a rename can start editing it.
					n.ListViewItem = li;
					InitItem(li);
					Items.Add(li);
				}
			}
			EndUpdate();
		}

		public virtual void LoadColumns() {
			Columns.Clear();
			Columns.Add("Name", "Name", 220);
			Columns.Add("Folder", "Folder", 200);
		}

		/// <summary>Fills the item's other columns from its node.</summary>
		protected void InitItem(FileBrowserListViewItem li) {
			var n = li.Tag as GenericFileBrowserNode;
			IUrl folder = n.Url.ToFolder();
			// The second column shows the file's folder as a path.
			li.SubItems.Add(folder == null ? "" : folder.ToFileSystemPath());
			li.ToolTipText = n.Url.ToFileSystemPath();
		}

		/// <summary>A context menu filled, each time it opens, by the selected node.</summary>
		public virtual ContextMenuStrip NewContextMenuStrip() {
			var ms = new ContextMenuStrip();
			ms.Opening += (s, e) => {
				ms.Items.Clear();
				GenericFileBrowserNode node = SelectedFileBrowserNode;
				if (node == null) {
					e.Cancel = true;
					return;
				}
				node.FillContextMenu(ms);
				FileBrowser.TidySeparators(ms.Items);
				CommandRouter.UpdateItems(ms.Items);
			};
			return ms;
		}

		public virtual void LoadSettings(Registry parentReg) {
			var reg = new Registry(parentReg, "Columns");
			foreach (ColumnHeader c in Columns) {
				int width;
				// A stored width is used only when it parses as a positive number. Missing or
				// unreadable values keep the default width.
				if (int.TryParse(reg.GetString(c.Name, null), out width) && width > 0)
					c.Width = width;
			}
		}

		public virtual void SaveSettings(Registry parentReg) {
			var reg = new Registry(parentReg, "Columns");
			foreach (ColumnHeader c in Columns)
				reg.Set(c.Name, c.Width);
		}

		public virtual bool OnEditRenameCommand(CommandContext cc) {
			GenericFileBrowserNode node = SelectedFileBrowserNode;
			if (cc.InUpdate) {
				cc.Enabled = node != null && node.CanModify;
				return true;
			}
			// Label editing is switched on only for this edit and switched off again in
			// OnAfterLabelEdit.
			LabelEdit = true;
			node.ListViewItem.BeginEdit();
			return true;
		}

		void OnAfterLabelEdit(object sender, LabelEditEventArgs e) {
			LabelEdit = false;
			var node = Items[e.Item].Tag as GenericFileBrowserNode;
			// Does nothing for a cancelled edit (null label), a row without a node, or an
			// unchanged name.
			if (e.Label == null || node == null || e.Label == node.Text)
				return;
			// Moves the file within its own folder, so a.txt renamed to b.txt becomes b.txt beside
			// it.
			FileSystem.Shared.MoveFile(node.Url, node.Url.ToFolder().AddFile(e.Label));
			// The edit is cancelled so the typed text is not kept. LoadFiles then rebuilds the
			// rows from disk.
			e.CancelEdit = true;
			LoadFiles();
		}

		public virtual bool OnCommand(CommandContext cc) {
			if (cc.Command is EditRenameCommand)
				return OnEditRenameCommand(cc);
			return false;
		}

		public virtual IResponder GetNextResponder() {
			return FileBrowser;
		}

		public virtual IResponder GetFirstResponder() {
			return this;
		}
	}
}
