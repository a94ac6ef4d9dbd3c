/*
 * Edits topic files as a page layout whose segments are chosen by the project segmenter's topic
 * XPath, and adds a preview pane that can replace the segment grid. Init creates the hidden
 * preview pane, except for worker editors. OnOpened loads the file into the preview pane when it
 * has fewer than 500 segments. The toggle command swaps visibility between the grid and the
 * preview.
 */
namespace TELTATRO.LingoEditorKit
{
    using System;
    using System.Xml;
    using System.Windows.Forms;

    using TELTATRO;
    using TELTATRO.AppKit;

    using TELTATRO.CoreKit;

    using TELTATRO.LingoProjectKit;

    using TELTATRO.XmlKit;

    public class LingoTopicEditor : LingoPageLayoutEditor, ILingoPreviewingEditor, IOperationOriginator
    {
        protected int MaxSegmentCountForPreview
        {
            get
            {
                // The limit is strict: a file with 499 segments can be previewed, and one with 500
                // cannot, both when opening and when toggling.
                return 500;
            }
        }

        protected PreviewPaneView PreviewPane
        {
            get;
            set;
        }

        protected bool IsPreviewing
        {
            get
            {
                return PreviewPane.Visible;
            }
        }
        protected override string Xpath
        {
            get
            {
                return ProjectSegmenterController.TopicXpath;
            }
        }

        public XmlDocument TargetDocument
        {
            get
            {
                return base.Document;
            }
        }

        public LingoTopicEditor(LingoProject proj) : base(proj)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The preview pane is disposed only on the disposing path, before the base class
                // cleans up.
                if (this.PreviewPane != null)
                {
                    this.PreviewPane.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        public override void Init()
        {
            base.Init();
            // Worker editors get no preview pane.
            if (IsWorker)
            {
                return;
            }
            PreviewPane = new PreviewPaneView();
            PreviewPane.Visible = false;
            PreviewPane.Dock = DockStyle.Fill;
            PreviewPane.Init(this);
            // The pane is only added to the editor body when panes cannot be used.
            if (!CanUsePanes)
            {
                EditorBody.Controls.Add(PreviewPane);
                EditorBody.Controls.SetChildIndex(PreviewPane, 1);
            }
        }

        protected override void OnOpened()
        {
            base.OnOpened();
            if (IsWorker)
            {
                return;
            }
            if (this.Count < MaxSegmentCountForPreview)
            {
                PreviewPane.Open(CurrentUrl);
            }
            else
            {
                // Beyond the limit the preview pane is not opened, and the user is told why.
                this.UA.ReportException("This file is too big (more than 500 segments) to open in Preview Mode.");
            }
        }

        protected override void BuildStandardToolStripItems(ToolStrip strip)
        {
            base.BuildStandardToolStripItems(strip);
            Command.AddSeparatorTo(strip);
            new LingoMdiEditorApi.ViewTogglePreviewModeCommand().AddTo(this, strip);
        }

        public override bool OnCommand(CommandContext cc)
        {
            Command c = cc.Command;
            if (c is TELTATRO.LingoMdiEditorApi.ViewTogglePreviewModeCommand)
                return OnViewTogglePreviewModeCommand(cc);
            else
                return base.OnCommand(cc);
        }

        protected bool OnViewTogglePreviewModeCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                // Checked while the preview is showing; disabled once the file reaches the segment
                // limit.
                cc.Enabled = this.Count < MaxSegmentCountForPreview;
                cc.Checked = this.IsPreviewing;
                return true;
            }

            try
            {
                // UI updates stay suppressed during the swap; the finally block restores the
                // count, including on the early return.
                this.DisableUIUpdates++;
                if (this.IsPreviewing)
                {
                    this.PreviewPane.Visible = false;
                    this.PaneView.Visible = true;
                    this.PaneView.SelectPrimary();
                    return true;
                }
                else
                {
                    this.PaneView.Visible = false;
                    this.PreviewPane.Visible = true;
                    this.PreviewPane.SelectPrimary();
                }
            }
            finally
            {
                this.DisableUIUpdates--;
            }
            return true;
        }

        /// <summary>
        /// Explicit interface implementation that exposes this editor's RootEditor.
        /// </summary>
        Editor ILingoPreviewingEditor.RootEditor
        {
            get
            {
                return this.RootEditor;
            }
        }
    }

}
