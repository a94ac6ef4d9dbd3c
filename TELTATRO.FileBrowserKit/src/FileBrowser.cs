/*
 * Shows a folder tree built from RootUrl on disk. The list view handed to SetListView shows the
 * files that MatchesPattern accepts for the folder chosen in the tree. Selecting a folder reloads
 * the list, and the tree and list context menus are rebuilt from the chosen node's FillContextMenu
 * each time they open. Commands arrive through OnCommand. Each handler answers an update pass
 * (cc.InUpdate) by setting Enabled, and otherwise acts on the selected files or folder. As a
 * responder it passes on to its PaneView. FilePropertiesDialog shows a node's properties in a grid
 * and returns only the edited values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.FileBrowserKit {
	/// <summary>
	/// Browses the files below a folder: the folders as a tree, the files as a list. It handles the
	/// commands of its nodes' context menus.
	/// </summary>
	public class FileBrowser : UserControl, IResponder {
		/// <summary>The "Open With" choice that hands the file to the system.</summary>
		public const string SystemOpenAs = "system";

		/// <summary>
		/// HideSelection is false so the chosen folder stays marked when focus moves to the list.
		/// The list's filter and several commands read that choice.
		/// </summary>
		TreeView mFolders = new TreeView { Dock = DockStyle.Top, Height = 110, HideSelection = false };
		Splitter mSplitter = new Splitter { Dock = DockStyle.Top };
		FileBrowserListView mListView;
		UserAgent mUA = new UserAgent();

		public FileBrowser() {
			Pattern = "*";
			// The list view from SetListView must exist by the time a folder is selected.
			mFolders.AfterSelect += (s, e) => mListView.LoadFiles();
			// A right-click first selects the node under the mouse, so the context menu and
			// SelectedFolderNode refer to that node.
			mFolders.NodeMouseClick += (s, e) => { if (e.Button == MouseButtons.Right) mFolders.SelectedNode = e.Node; };
			var treeMenu = new ContextMenuStrip();
			treeMenu.Opening += (s, e) => {
				treeMenu.Items.Clear();
				var node = mFolders.SelectedNode == null ? null : mFolders.SelectedNode.Tag as GenericFileBrowserNode;
				if (node == null) {
					// No menu is shown when the chosen tree node carries no browser node.
					e.Cancel = true;
					return;
				}
				node.FillContextMenu(treeMenu);
				// Separators are tidied before CommandRouter updates the items' state.
				TidySeparators(treeMenu.Items);
				CommandRouter.UpdateItems(treeMenu.Items);
			};
			mFolders.ContextMenuStrip = treeMenu;
		}

		public UserAgent UA {
			get { return mUA; }
		}

		public PaneView PaneView { get; set; }

		public Editor RootEditor {
			get { return PaneView == null ? null : PaneView.RootEditor; }
		}

		/// <summary>The folder the browser shows.</summary>
		public virtual IUrl RootUrl { get; set; }

		public virtual bool DisplayFiles {
			get { return true; }
		}

		/// <summary>The file name pattern the list shows ("*", "*.xlf;*.htm").</summary>
		public string Pattern { get; set; }

		public FileBrowserListView ListView {
			get { return mListView; }
		}

		public TreeView FolderTree {
			get { return mFolders; }
		}

		/// <summary>The folder chosen in the tree, else null.</summary>
		public GenericFileBrowserNode SelectedFolderNode {
			get { return mFolders.SelectedNode == null ? null : mFolders.SelectedNode.Tag as GenericFileBrowserNode; }
		}

		public void SetListView(FileBrowserListView listView) {
			// Must be called before the browser is used: LoadFiles, the double-click, the menus
			// and the commands all rely on mListView.
			mListView = listView;
			mListView.FileBrowser = this;
			mListView.ContextMenuStrip = mListView.NewContextMenuStrip();
			mListView.DoubleClick += (s, e) => CommandRouter.TryInvoke(mListView, mListView, new ViewOpenSelectionCommand());
			// The order matters for docking. The control added last docks first, so the tree takes
			// the top and the splitter sits below it. BringToFront then makes the list, set to
			// Fill, take what is left.
			Controls.Add(mListView);
			Controls.Add(mSplitter);
			Controls.Add(mFolders);
			mListView.BringToFront();
			mListView.LoadColumns();
		}

		/// <summary>Whether a file is listed: it matches the pattern and lies in the folder chosen in the tree.</summary>
		public virtual bool MatchesPattern(IUrl url) {
			GenericFileBrowserNode folder = SelectedFolderNode;
			// Only a chosen folder below the root filters files; with the root or nothing chosen,
			// every file passes. The trailing separator keeps folder /a/b from matching
			// /a/bc/x.txt.
			if (folder != null && folder.Parent != null && !url.ToFileSystemPath().StartsWith(folder.Url.ToFileSystemPath().TrimEnd('/', '\\') + Path.DirectorySeparatorChar))
				return false;
			// An empty pattern lets every file through. Otherwise the file name must match any one
			// of the ';'-separated patterns, each trimmed and converted by
			// FileSystem.PatternToRegex.
			return string.IsNullOrEmpty(Pattern) || Pattern.Split(';').Any(p => FileSystem.PatternToRegex(p.Trim()).IsMatch(url.Name));
		}

		public virtual GenericFileBrowserNode CreateFileBrowserNode(GenericFileBrowserNode parent, IUrl url, bool isFolder) {
			var node = new GenericFileBrowserNode();
			node.Init(this, parent, url);
			return node;
		}

		/// <summary>A value of a node the browser knows besides the node itself.</summary>
		public virtual object TryGetProperty(GenericFileBrowserNode node, PropertyPath path, object def) {
			// Knows nothing beyond the node by default, so the caller's default comes back.
			return def;
		}

		/// <summary>The names of the properties the Properties dialog shows for a node.</summary>
		public virtual IEnumerable<string> GetPropertyNames(GenericFileBrowserNode node) {
			return new[] { "Name", "Location" };
		}

		/// <summary>Shows the folders and files anew.</summary>
		public virtual void Reload() {
			mFolders.BeginUpdate();
			mFolders.Nodes.Clear();
			// Without an existing root folder the tree stays empty. The list is still reloaded,
			// and LoadFiles makes the same check and so ends up empty too.
			if (RootUrl != null && Directory.Exists(RootUrl.ToFileSystemPath())) {
				TreeNode root = AddFolderNode(mFolders.Nodes, null, RootUrl);
				root.Expand();
			}
			mFolders.EndUpdate();
			if (mListView != null)
				mListView.LoadFiles();
		}

		TreeNode AddFolderNode(TreeNodeCollection nodes, GenericFileBrowserNode parent, IUrl url) {
			GenericFileBrowserNode node = CreateFileBrowserNode(parent, url, true);
			var tn = new TreeNode(node.Text) { Tag = node };
			node.TreeNode = tn;
			nodes.Add(tn);
			// Recurses into every subfolder when the tree is built, skipping names that start with
			// a dot. Sorting is ordinal, so "B" comes before "a".
			foreach (string sub in Directory.GetDirectories(url.ToFileSystemPath()).Where(d => !Path.GetFileName(d).StartsWith(".")).OrderBy(d => d, StringComparer.Ordinal))
				AddFolderNode(tn.Nodes, node, new Url(sub));
			return tn;
		}

		/// <summary>Drops separators at the ends of a menu and doubled ones.</summary>
		public static void TidySeparators(ToolStripItemCollection items) {
			// Walks backwards so that a removal does not shift items still to be checked. A
			// separator is dropped when it is first, last, or follows another separator.
			for (int i = items.Count - 1; i >= 0; i--) {
				if (items[i] is ToolStripSeparator && (i == 0 || i == items.Count - 1 || items[i - 1] is ToolStripSeparator))
					items.RemoveAt(i);
			}
			if (items.Count > 0 && items[0] is ToolStripSeparator)
				items.RemoveAt(0);
		}

		#region Commands

		IEnumerable<GenericFileBrowserNode> SelectedFiles {
			// Only leaf nodes count, so folders selected in the list are left out.
			get { return mListView == null ? Enumerable.Empty<GenericFileBrowserNode>() : mListView.SelectedFileBrowserNodes.Where(n => n.IsLeaf); }
		}

		/// <summary>What a command is for: the selected files, else the folder chosen in the tree.</summary>
		public IEnumerable<IUrl> SelectedUrls {
			get {
				List<IUrl> files = SelectedFiles.Select(n => n.Url).ToList();
				// Falls back to the chosen folder only when no file is selected.
				if (files.Count == 0 && SelectedFolderNode != null)
					files.Add(SelectedFolderNode.Url);
				return files;
			}
		}

		/// <summary>The node a command is for: the selected file, else the folder chosen in the tree.</summary>
		GenericFileBrowserNode CommandNode {
			get {
				// When the tree has focus, the folder is used even if files are still selected in
				// the list.
				if (mFolders.Focused || mListView == null || mListView.SelectedFileBrowserNode == null)
					return SelectedFolderNode;
				return mListView.SelectedFileBrowserNode;
			}
		}

		public virtual bool OnCommand(CommandContext cc) {
			if (cc.Command is ViewOpenSelectionCommand)
				return OnViewOpenSelectionCommand(cc);
			if (cc.Command is FileOpenWithCommand)
				return OnFileOpenWithCommand(cc);
			if (cc.Command is EditPropertiesCommand)
				return OnEditPropertiesCommand(cc);
			if (cc.Command is TreeToggleExpandCommand || cc.Command is TreeToggleExpandDeepCommand)
				return OnTreeToggleExpandCommand(cc);
			if (cc.Command is TELTATRO.FileBrowserApi.EditOpenWindowsExplorerCommand)
				return OnEditOpenWindowsExplorerCommand(cc);
			return false;
		}

		bool OnViewOpenSelectionCommand(CommandContext cc) {
			// In the update pass, the command is enabled only when files are selected and there is
			// an editor to open them in. Nothing is opened.
			if (cc.InUpdate) {
				cc.Enabled = SelectedFiles.Any() && RootEditor != null;
				return true;
			}
			// ToList takes the selection before any editor opens, so later changes to the
			// selection do not affect the loop.
			foreach (GenericFileBrowserNode node in SelectedFiles.ToList())
				RootEditor.OpenEditorForUrl(node.Url);
			return true;
		}

		bool OnFileOpenWithCommand(CommandContext cc) {
			GenericFileBrowserNode node = SelectedFiles.FirstOrDefault();
			if (cc.InUpdate) {
				cc.Enabled = node != null && RootEditor != null;
				return true;
			}
			string openAs = cc.Argument as string;
			// The "system" argument goes to TrySendFile with the "open" verb and reports a warning
			// when that fails. Any other argument chooses an editor.
			if (openAs == SystemOpenAs) {
				if (!UA.TrySendFile("open", node.Url))
					UA.ReportWarning(string.Format("No program opens {0}.", node.Url.ToUIString()));
				return true;
			}
			// A copy carries the OpenAs choice, so the node's own Url is left unchanged. An empty
			// argument means no preference and becomes null.
			Url url = new Url(node.Url) { OpenAs = string.IsNullOrEmpty(openAs) ? null : openAs };
			RootEditor.OpenEditorForUrl(url);
			return true;
		}

		bool OnEditPropertiesCommand(CommandContext cc) {
			GenericFileBrowserNode node = CommandNode;
			if (cc.InUpdate) {
				cc.Enabled = node != null && node.CanRunProperties;
				return true;
			}
			// Each value is read from the node at the path prop/<name> with null as the default,
			// then turned into text, with "" for null.
			var values = GetPropertyNames(node).Select(n => new KeyValuePair<string, string>(n, Convert.ToString(node.TryGetProperty(new PropertyPath('/', "prop/" + n), null)))).ToList();
			var changed = FilePropertiesDialog.Show(FindForm(), node.Text, values);
			// A null result means the dialog was cancelled, so nothing is written.
			if (changed == null)
				return true;
			foreach (var kvp in changed)
				node.SetProperty(new PropertyPath('/', "prop/" + kvp.Key), kvp.Value);
			return true;
		}

		bool OnTreeToggleExpandCommand(CommandContext cc) {
			TreeNode tn = mFolders.SelectedNode;
			if (cc.InUpdate) {
				// Disabled for a folder with no subfolders, since there is nothing to expand.
				cc.Enabled = tn != null && tn.Nodes.Count > 0;
				return true;
			}
			// Expand All always expands the whole subtree, while the plain command toggles only
			// this node.
			if (cc.Command is TreeToggleExpandDeepCommand)
				tn.ExpandAll();
			else if (tn.IsExpanded)
				tn.Collapse();
			else
				tn.Expand();
			return true;
		}

		bool OnEditOpenWindowsExplorerCommand(CommandContext cc) {
			GenericFileBrowserNode node = SelectedFolderNode;
			if (cc.InUpdate) {
				cc.Enabled = node != null;
				return true;
			}
			// Opens the folder chosen in the tree with the "open" verb, not the selected file.
			if (!UA.TrySendFile("open", node.Url))
				UA.ReportWarning(string.Format("Unable to show {0} in the file manager.", node.Url.ToUIString()));
			return true;
		}

		public IResponder GetNextResponder() {
			return PaneView;
		}

		public IResponder GetFirstResponder() {
			// The list answers first while it has focus; otherwise the browser itself does.
			return mListView != null && mListView.Focused ? (IResponder)mListView : this;
		}

		#endregion
	}

	/// <summary>Shows a node's properties, name and value, and lets the user change the values.</summary>
	public static class FilePropertiesDialog {
		/// <summary>The values the user changed; null when cancelled.</summary>
		public static Dictionary<string, string> Show(IWin32Window owner, string title, IList<KeyValuePair<string, string>> values) {
			// The using block disposes the form on every path, including cancel.
			using (var form = new Form { Text = title + " Properties", StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(420, 300), MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false }) {
				var grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
				grid.Columns.Add("Property", "Property");
				grid.Columns.Add("Value", "Value");
				// Names are read-only, so each row's name still matches a key in values when the
				// grid is read back.
				grid.Columns[0].ReadOnly = true;
				foreach (var kvp in values)
					grid.Rows.Add(kvp.Key, kvp.Value);
				var buttons = new Panel { Dock = DockStyle.Bottom, Height = 40 };
				var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 250, Top = 8 };
				var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 335, Top = 8 };
				buttons.Controls.AddRange(new Control[] { ok, cancel });
				form.Controls.Add(grid);
				form.Controls.Add(buttons);
				form.AcceptButton = ok;
				form.CancelButton = cancel;
				if (form.ShowDialog(owner) != DialogResult.OK)
					return null;
				// Commits a cell still being edited, so a value typed without leaving the cell is
				// counted.
				grid.EndEdit();
				var changed = new Dictionary<string, string>();
				foreach (DataGridViewRow row in grid.Rows) {
					string name = (string)row.Cells[0].Value;
					string value = Convert.ToString(row.Cells[1].Value);
					// Rows are matched to the originals by name. If names repeat, the first pair
					// with that name is the one compared.
					if (values.First(v => v.Key == name).Value != value)
						changed[name] = value;
				}
				return changed;
			}
		}
	}
}
