/*
 * Shows the files of the Lingo project held by the owning LingoFileBrowser as flat list items,
 * each backed by a LingoFileBrowserNode that the browser creates. LoadFiles takes the project from
 * the browser and merges the collected files with the source of each project file entry. It
 * filters them by the browser's pattern and replaces the whole item set between BeginUpdate and
 * EndUpdate. Renaming is refused through the rename command handler, and Return opens the selected
 * node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.FileBrowserKit;

using Lingo = TELTATRO.LingoProjectKit;

namespace TELTATRO.LingoFileBrowserKit
{
    /// <summary>ファイル一覧ビュー
    /// </summary>
    public class LingoFileBrowserListView : FileBrowserListView
    {
        /// <summary>対象プロジェクト
        /// </summary>
        public Lingo.LingoProject Project { get; protected set; }

        /// <summary>初期化
        /// </summary>
        public LingoFileBrowserListView()
        { }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// プロジェクトのファイル一覧を表示する。
        /// </summary>
        /// <remarks>
        /// <para>
        /// プロジェクトのファイル一覧を表示する。
        /// プロバイダからのFileBrowserNodeで表示を行う。
        /// </para>
        /// </remarks>
        public override void LoadFiles()
        {
            var fb = this.FileBrowser as LingoFileBrowser;

            // Returns early and leaves the existing items untouched when the browser is not a
            // LingoFileBrowser, file display is off, or no project is loaded.
            if( fb == null || !fb.DisplayFiles || fb.Project == null ) { return; }

            // Stored before any node is built so that the view, its nodes and later handlers all
            // refer to the same project.
            Project = fb.Project;
            BeginUpdate();
            Items.Clear();

            var items = new List<ListViewItem>();

            // Union drops duplicates, so a URL that is both collected and listed as a file source
            // gets one item; collected files come first, then sources not already seen, and only
            // URLs accepted by MatchesPattern are kept.
            foreach( var u in Project.CollectFiles().Union(Project.Files.Select(f => f.Source)).Where(u => fb.MatchesPattern(u)) ) {
                // A null parent and false are passed because the list is flat, with no tree parent
                // for the node.
                var node = fb.CreateFileBrowserNode(null, u, false) as LingoFileBrowserNode;
                var item = new FileBrowserListViewItem();

                item.Tag = node;
                item.Text = node.Text;
                // Links both ways, item Tag to node and node.ListViewItem to item, so a selection
                // can be mapped in either direction.
                node.ListViewItem = item;
                node.Project = Project;

                InitItem(item);
                items.Add(item);
            }

            // All items are added in one batch after the loop, still inside the update block, so
            // the view redraws once.
            Items.AddRange(items.ToArray());
            EndUpdate();
        }

        public override void LoadColumns()
        {
            base.LoadColumns();
        }

        /// <summary>
        /// Right-click to display menu.
        /// </summary>
        public override ContextMenuStrip NewContextMenuStrip()
        {
            return base.NewContextMenuStrip();
        }

        public override void LoadSettings( Registry parentReg )
        {
            base.LoadSettings( parentReg );
        }

        public override void SaveSettings( Registry parentReg )
        {
            base.SaveSettings( parentReg );
        }

        //
        // 改名を禁止する。
        //

        public override bool OnEditRenameCommand( CommandContext cc )
        {
            // During a command state query the rename command is shown disabled; otherwise it
            // still returns true without renaming, so the command counts as handled and nothing
            // changes.
            if( cc.InUpdate ) {
                cc.Enabled = false;
                return true;
            }
            return true;
        }

        protected override bool ProcessCmdKey( ref Message msg, Keys keyData )
        {
            // Return with a selected node runs the open command and consumes the key; with no
            // selection Return falls through to the base handling.
            if( keyData.Equals(Keys.Return) && SelectedFileBrowserNode != null ) {
                CommandRouter.TryInvoke( this, this, new ViewOpenSelectionCommand() );
                return true;
            }

            return base.ProcessCmdKey( ref msg, keyData );
        }
    }
}
