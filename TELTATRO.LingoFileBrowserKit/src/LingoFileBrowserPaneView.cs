/*
 * Pane that plugs the Lingo file browser and its list view into the generic file browser pane by
 * overriding the two factory methods.
 */
using System.Windows.Forms;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.FileBrowserKit;

using Lingo = TELTATRO.LingoProjectKit;

namespace TELTATRO.LingoFileBrowserKit
{
    /// <summary>ファイルブラウザのペインビュー
    /// </summary>
    public class LingoFileBrowserPaneView : FileBrowserPaneView
    {
        /// <summary>初期化
        /// </summary>
        public LingoFileBrowserPaneView()
        { }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public override FileBrowser CreateFileBrowser()
        {
            // Paired with the list view below, whose LoadFiles reads its project only from a
            // LingoFileBrowser.
            return new LingoFileBrowser();
        }

        public override FileBrowserListView CreateFileBrowserListView()
        {
            return new LingoFileBrowserListView();
        }
    }
}
