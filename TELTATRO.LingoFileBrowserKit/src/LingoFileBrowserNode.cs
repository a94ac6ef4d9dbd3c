/*
 * Represents one file of a Lingo project in the browser, taking its display text, indicator image,
 * conditions and file properties from the LingoProject. The node always reports that it cannot be
 * modified. If no project was set beforehand, Init1 takes it from the owning LingoFileBrowser.
 * Property writes under "prop" go to the project and then to each open editor showing the same
 * URL. Property reads try the base node first, then the browser, then the project. The context
 * menu differs between leaf and non-leaf nodes.
 */
using System;
using System.Windows.Forms;

using TELTATRO.CoreKit;
using TELTATRO.AppKit;
using TELTATRO.FileBrowserKit;

using Lingo = TELTATRO.LingoProjectKit;
using FbApi = TELTATRO.FileBrowserApi;
using MdiApi = TELTATRO.LingoMdiEditorApi;
using System.Drawing;

namespace TELTATRO.LingoFileBrowserKit
{
    /// <summary>ノード
    /// </summary>
    public class LingoFileBrowserNode : GenericFileBrowserNode
    {
        /// <summary>対象プロジェクト
        /// </summary>
        public Lingo.LingoProject Project { get; set; }

        /// <summary>クリップボードフォーマット
        /// </summary>
        public override string ClipboardFormat {
            get { return "fltoc"; }
        }

        /// <summary>クリップボードフォーマット
        /// </summary>
        public override string ClipboardFormatAlt {
            get { return "flbrs"; }
        }

        /// <summary>クリップボードフォーマット
        /// </summary>
        public override string ClipboardFormatAlt2 {
            get { return "url"; }
        }

        /// <summary>リーフ判定
        /// </summary>
        public override bool IsLeaf {
            get { return base.IsLeaf; }
        }

        /// <summary>プロパティ実行可
        /// </summary>
        /// <value><b>true</b> ならプロパティ実行可能(デフォルト)。</value>
        public override bool CanRunProperties {
            // Properties can be run only on leaf nodes.
            get { return IsLeaf; }
        }

        /// <summary>
        /// Condition cache, filled on the first read that yields a non-null list and reused
        /// afterwards; a null result from the project is not cached, so the lookup repeats on the
        /// next read.
        /// </summary>
        StringList mConditions;

        /// <summary>対象ファイルのコンディション.
        /// </summary>
        public virtual StringList Conditions
        {
            get {
                if( mConditions != null ) { return mConditions; }
                // Returns null without touching the cache while the node has no browser.
                if( FileBrowser == null ) { return null; }

                mConditions = Project.TryGetConditionsForFile( Url );
                return mConditions;
            }
        }

        public override bool CanModify {
            get { return false; }
        }

        /// <summary>初期化
        /// </summary>
        public LingoFileBrowserNode()
        { }

        //
        // 改名は禁止する。
        //

        /// <summary>ポップアップメニューを構築する
        /// </summary>
        /// <param name="ms">This <b>ContextMenuStrip</b>.</param>
        protected override void BuildContextMenu( ContextMenuStrip ms )
        {
            Command.AddSeparatorTo( ms );

            // Expand and deep-expand commands appear only for non-leaf nodes, each block closed by
            // its own separator.
            if( !IsLeaf ) {
                new TreeToggleExpandCommand().AddTo( FileBrowser, ms );
                new TreeToggleExpandDeepCommand().AddTo( FileBrowser, ms );
                Command.AddSeparatorTo( ms );
            }

            // Leaf nodes get open and open-with entries; other nodes get an entry that opens
            // Windows Explorer instead.
            if( IsLeaf ) {
                new ViewOpenSelectionCommand().AddTo( FileBrowser, ms );
                AddOpenWithMenu( ms );
            }
            else {
                new FbApi.EditOpenWindowsExplorerCommand().AddTo( FileBrowser, ms );
            }

            Command.AddSeparatorTo( ms );
            // The bundle command is offered for both leaf and non-leaf nodes.
            new MdiApi.FileCreateBundleCommand().AddTo( FileBrowser, ms );

            // Statistics and string upload apply only to single files, so they appear only on
            // leaves.
            if( IsLeaf ) {
                new MdiApi.ToolsComputeStatisticsCommand().AddTo( FileBrowser, ms );
                Command.AddSeparatorTo( ms );
                new MdiApi.ToolsUploadStringsCommand().AddTo( FileBrowser, ms );
            }

            Command.AddSeparatorTo( ms );
            new EditPropertiesCommand().AddTo( FileBrowser, ms );
        }

        /// <summary>表示アイコンを指定する
        /// </summary>
        /// <returns>インジケータのための 20x20 以下の <see cref="System.Drawing.Image"/> を示す
        /// <see cref="System.Drawing.Image"/>。</returns>
        protected override Image CreateIndicatorImage()
        {
            // Built from the Conditions property, so drawing the indicator also reads or fills the
            // condition cache.
            return Project.CreateIndicatorImage( Conditions );
        }

        protected override void Init1()
        {
            base.Init1();

            // A project that is already set is kept; otherwise it is read from the owning browser,
            // taken as a LingoFileBrowser.
            if( Project == null && FileBrowser != null ) {
                Project = (FileBrowser as LingoFileBrowser).Project;
            }
        }

        protected override void InitText()
        {
            // The display text comes from the project rather than from the URL alone, so Project
            // must be set before this runs.
            Text = Project.GetDisplayName( Url );
        }

        //
        // ファイルプロパティを処理する。
        //

        /// <summary>プロパティを指定する
        /// </summary>
        /// <param name="path">The <see cref="PropertyPath"/>.</param>
        /// <param name="value">プロパティの値。</param>
        public override void SetProperty( PropertyPath path, object value )
        {
            // Handled here only when the first path element is "prop" and the project recognizes
            // the second element as a file property of this URL; any other path goes to the base
            // setter.
            if( path[0] == "prop" ) {
                string key = path.TryGetAt( 1 );

                if( Project.IsFileProperty( Url, key ) ) {
                    string text = null;
                    // Editors receive the string form, or null for a null value, while the project
                    // stores the original object.
                    if( value != null ) { text = value.ToString(); }

                    Project.SetFileProperty( Url, key, value );

                    // Each contained editor whose current URL equals this node's URL is told about
                    // the change, so open documents stay in step with the project.
                    foreach( var e in FileBrowser.RootEditor.ContainedEditors ) {
                        if( e.CurrentUrl.Equals( Url ) ) {
                            e.TryRunSetFilePropertyOperation( key, text );
                        }
                    }
                    // Returns here so the base setter does not also process a property the project
                    // has already taken.
                    return;
                }
            }

            base.SetProperty( path, value );
        }

        /// <summary>プロパティを取得する.
        /// </summary>
        /// <returns>プロパティの値。<paramref name="def"/> を返す場合がある。</returns>
        /// <param name="path">The <see cref="PropertyPath"/>.</param>
        /// <param name="def">取得できなかった場合に返すオブジェクト。</param>
        public override object TryGetProperty( PropertyPath path, object def )
        {
            // With no project, def is returned without consulting any source.
            if( Project == null ) { return def; }

            // Each source is given null as its default so that ?? falls through to the next one.
            // For example, for "prop/key", when both base and browser return null, the project's
            // value for key is returned, or def if that is null as well.
            return
                base.TryGetProperty( path, null ) ??
                FileBrowser.TryGetProperty( this, path, null ) ??
                Project.LookupFileProperty( Url, path.TryGetAt(1) ) ?? def;
        }

        /// <summary><format>format</format> で <see cref="System.Windows.Forms.DataFormats"/>
        /// が指定されたときにドラッグデータを提供する。
        /// </summary>
        /// <returns><paramref name="format"/> による <see cref="System.Windows.Forms.DataFormats"/>。</returns>
        public override object ProvideData( string format )
        {
            return base.ProvideData( format );
        }
    }
}
