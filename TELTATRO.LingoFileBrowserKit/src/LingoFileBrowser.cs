using System;
using System.Collections.Generic;
using System.Linq;

using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.FileBrowserKit;

using Lingo = TELTATRO.LingoProjectKit;

namespace TELTATRO.LingoFileBrowserKit
{
    /// <summary>
    /// The File List's browser: the folders of the main window's current project, and its files.
    /// </summary>
    public class LingoFileBrowser : FileBrowser
    {
        public Lingo.LingoProject Project
        {
            get { return RootEditor == null ? null : RootEditor.GetCurrentProject() as Lingo.LingoProject; }
        }

        public override IUrl RootUrl
        {
            get { return Project == null ? null : Project.BaseUrl; }
            set { }
        }

        public override GenericFileBrowserNode CreateFileBrowserNode(GenericFileBrowserNode parent, IUrl url, bool isFolder)
        {
            var node = new LingoFileBrowserNode();
            node.Init(this, parent, url);
            return node;
        }

        /// <summary>A project file's copy in Source is listed only under a folder chosen below the project's; elsewhere the file is listed by its translation.</summary>
        public override bool MatchesPattern(IUrl url)
        {
            IUrl target = Project.GetTargetUrl(url);
            return base.MatchesPattern(url) && (target == null || target.Equals(url) || SelectedFolderNode != null && SelectedFolderNode.Parent != null);
        }

        public override IEnumerable<string> GetPropertyNames(GenericFileBrowserNode node)
        {
            return base.GetPropertyNames(node).Concat(Project == null ? Enumerable.Empty<string>() : Project.GetFilePropertyNames(node.Url));
        }
    }
}
