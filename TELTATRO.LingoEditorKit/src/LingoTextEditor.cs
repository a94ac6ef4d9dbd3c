/*
 * Provides a plain text editor for correcting a project file whose XML failed to parse;
 * CreateEditor builds one only for URLs opened as "fixxml". After each save the file is parsed
 * again. On success it is segmented with the source language's segmenter when there is one,
 * written back as XHTML, and its language attribute is set. A source file is then also copied to
 * the target folder. Document holds the last parsed document and is null after a failed parse.
 * IsSource decides between source and target by checking whether the URL sits under the project's
 * source folder.
 */
namespace TELTATRO.LingoEditorKit
{
    using System.Xml;

    using TELTATRO;
    using TELTATRO.AppKit;
    using TELTATRO.CoreKit;

    using TELTATRO.LingoProjectKit;

    using TELTATRO.SqlKit;

    using TELTATRO.XmlKit;
    using TELTATRO.GridViewEditorKit;

    using TELTATRO.TextUtilitiesKit;

    public class LingoTextEditor : SimpleTextEditor
    {
        /// <summary>
        /// Null when there is no project or no open file; otherwise true only for files under the
        /// source folder.
        /// </summary>
        protected bool? IsSource
        {
            get
            {
                if (Project == null)
                    return null;
                if (base.CurrentUrl == null)
                    return null;
                return Project.SourceFolder.IsPrefixOf(base.CurrentUrl);
            }
        }

        protected bool IsValidXml
        {
            get
            {
                // Document is set only by a successful parse in OnSaved or in the copy command.
                return (Document != null);
            }
        }

        protected XmlDocument Document
        {
            get;
            set;
        }

        public LingoProject Project
        {
            get;
            private set;
        }

		public override string TypeLabel
		{
			get
			{
				return "Correction Editor";
			}
		}

		public override string RegistryRoot
		{
			get
			{
				return "LingoTextEditor";
			}
		}

		public LingoTextEditor(LingoProject project)
            : base()
		{
            EnableInfoBar = true;
			HelpSystemCSHID = "CSHIDXXX";
            Project = project;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void BuildStandardToolStripItems(System.Windows.Forms.ToolStrip strip)
        {
            // Files in the target folder keep the standard toolbar; any other file gets only a
            // label, the info bar toggle and the copy command.
            if (this.CurrentUrl != null && this.Project != null && Project.TargetFolder.IsPrefixOf(this.CurrentUrl))
            {
                base.BuildStandardToolStripItems(strip);
                return;
            }
            if (!CanUseMenuStrip && TypeLabel != null)
            {
                Command.AddLabelTo(strip, TypeLabel);
            }
            if (EnableInfoBar)
            {
                new ViewToggleShowInfoBarCommand().AddTo(this, strip);
            }
            Command.AddSeparatorTo(strip);
            new LingoMdiEditorApi.FileCopyCorrectedToTargetCommand().AddTo(this, strip);
            return;
        }


        protected override void InitInfoBar()
        {
            this.InfoBar.InfoText = "Fix the XML in this file and then save it so Lingo can open it for translating.";
        }

        protected override void OnSaved()
        {
            base.OnSaved();
            // The saved file is parsed again from disk; an XmlException clears Document and ends
            // the save handling without any message.
            XmlDocument xml = new XmlDocument();
            try
            {
                XmlDocumentWrapper.Load(xml, this.CurrentUrl);
            }
            catch (XmlException)
            {
                Document = null;
                return;
            }

            bool? is_source = this.IsSource;
            // When no segmenter exists for the source language, the parsed document is used as it
            // is.
            XmlSegmenter seg = XmlSegmenter.Create(Project.SourceLanguage);
            if (seg != null)
            {
                Document = seg.Segment(xml);
            }
            else
            {
                Document = xml;
            }
            // The corrected file is kept segmented, as project creation leaves its topics, so its
            // segments pair with those of its target.
            XmlDocumentWrapper.SaveAsXhtml(Document, this.CurrentUrl);

            // With no project or URL, IsSource is null and no language attribute is set.
            if (is_source.HasValue)
            {
                // The language attribute is set on the document kept, the segmented one when there
                // is a segmenter.
                XmlNodeWrapper.SetAttribute(Document.DocumentElement, "xml:lang", is_source.Value ? Project.SourceLanguage : this.Project.Language);
                if (is_source.Value)
                {
                    // For a source file, the copy command runs next; it sets the project language
                    // on this same document before writing the target file.
                    CommandRouter.TryInvoke(this, this, new LingoMdiEditorApi.FileCopyCorrectedToTargetCommand());
                }
            }
            this.UA.Format("You have fixed the XML in the file. You can now translate it by reopening it from the file list.");
            this.UA.ConfirmOK();
            return;
        }

        public static Editor CreateEditor(IUrl url, LingoProject project)
        {
            // Only a project file opened as "fixxml" gets this editor; every other case returns
            // null so that another editor can be chosen.
            if (project == null)
            {
                return null;
            }

            if (url.OpenAs == "fixxml")
            {
                return new LingoTextEditor(project);
            }
            return null;
        }

        public override bool OnCommand(CommandContext cc)
        {
            Command c = cc.Command;

            if (c is TELTATRO.LingoMdiEditorApi.FileCopyCorrectedToTargetCommand)
                return OnFileCopyCorrectedToTargetCommand(cc);
            return base.OnCommand(cc);
        }

        protected bool OnFileCopyCorrectedToTargetCommand(CommandContext cc)
        {
            if (cc.InUpdate)
            {
                // Enabled only for source files; an unknown IsSource counts as false.
                cc.Enabled = this.IsSource.GetValueOrDefault();
                return true;
            }

            // With no parsed document, the current contents of the text box are parsed; if they
            // still fail, the command is aborted.
            if (!this.IsValidXml)
            {
                XmlDocument xd = new XmlDocument();
                try
                {
                    XmlDocumentWrapper.Load(xd, this.CurrentUrl, this.TextBox.Text);
                }
                catch (XmlException)
                {
                    cc.Aborted = true;
                    return true;
                }
                this.Document = xd;
            }
            // The target copy gets the project language and is saved at the target URL that the
            // project derives from the source URL.
            XmlNodeWrapper.SetAttributeString(this.Document.DocumentElement, "xml:lang", Project.Language);
            XmlDocumentWrapper.SaveAsXhtml(Document, Project.GetTargetUrl(CurrentUrl));
            return true;
        }
    }
}
