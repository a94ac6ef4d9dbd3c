using System.IO;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;
using TELTATRO.LingoProjectKit;

namespace TELTATRO.LingoProjectEditorKit
{
    public class LingoProjectEditor : PropertiesEditor
    {
         public override string RegistryRoot { get { return "LingoProjectEditor"; } }
        //-------------------------------------------------------------------------------
        //  Property Project
        //-------------------------------------------------------------------------------
        private LingoProject mProject;
        public LingoProject Project
        {
            get { return mProject; }
        }
        //-------------------------------------------------------------------------------
        //  Property TypeLabel
        //-------------------------------------------------------------------------------
        public override string TypeLabel
        {
            get { return "Project Editor"; }
        }
        //-------------------------------------------------------------------------------
        //  Constructors
        //-------------------------------------------------------------------------------
        public LingoProjectEditor(LingoProject proj)
        {
            mProject = proj;
            HideExtension = true;
            HelpSystemCSHID = "Project_Editor";
        }
        //-------------------------------------------------------------------------------
        //  Library.Editor Implementation
        //-------------------------------------------------------------------------------
        /// <summary>
        /// Override Dispose to release resources
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
        /// <summary>
        /// Override ComputeTitle to supply a title appropriate for this editor.
        /// </summary>
        public override string ComputeTitle()
        { 
            string title = "Project";
            // Modified is a count, so any non-zero value marks the title with an asterisk, e.g.
            // "Project*".
            if (Modified != 0)
                title += "*";
            return title;
        }
        /// <summary>
        /// This method is called when an editor is created to perform all required initializations.
        /// </summary>
        public override void Init()
        {
            base.Init();
        }
        /// <summary>
        /// Override to customize the process of setting default editor capabilities
        /// </summary>
        protected override void PostInitCapabilities()
        {
            base.PostInitCapabilities();
            // This editor never saves through the usual Save commands.
            CanSave = false;
            CanSaveAs = false;
            CanSaveTo = false;
        }
        /// <summary>
        /// Override to be notified if the editor form is within closing
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Reset abort flag
            Aborted = false;
            // Only ask if we are not closing within a project closing
            if (RootEditor.WithinClosing == 0)
            {
                // Runs only when this editor is closed on its own; during a project close
                // WithinClosing is non-zero and the form closes without asking.
                UA.Format("Do you want to close the project and all open documents?\n\nClick 'No' to just close the project editor.\nYou can reopen the project editor with the 'Project Properties' option in the 'Project Menu'");
                DialogResult answer = UA.ConfirmYesNoCancel();
                if (answer == DialogResult.Cancel)
                {
                    // Cancel keeps the editor open; Aborted tells the framework that the close did
                    // not happen.
                    Aborted = true;
                    e.Cancel = true;
                    return;
                }
                if (answer == DialogResult.Yes)
                {
                    // Yes also cancels this close, because closing the current project is left to
                    // RootEditor, which closes its open documents, this editor among them.
                    Aborted = true;
                    e.Cancel = true;
                    RootEditor.CloseCurrentProject();
                    return;
                }
                // No closes only this editor, so the project drops its reference to it; reopening
                // it from the Project Menu sets CurrentEditor again in OnOpened.
                Project.CurrentEditor = null;
            }
            base.OnFormClosing(e);
        }
        /// <summary>
        /// Override to set and add standard commands to a specific tool strip
        /// </summary>
        /// <param name="strip">The strip.</param>
        protected override void BuildStandardToolStripItems(ToolStrip strip)
        {
            base.BuildStandardToolStripItems(strip);
            Command.AddSeparatorTo(strip);
            // Adds the statistics command after a separator, showing both icon and text.
            new TELTATRO.LingoMdiEditorApi.ToolsComputeStatisticsCommand().AddToWithStyle(this, strip, ToolStripItemDisplayStyle.ImageAndText);
        }
        /// <summary>
        /// Load all PropertyPages
        /// </summary>
        protected override void LoadPropertyPages()
        {
            // Set Default Page
            StartupPage = "Project";
            // Load Project Page
            PropertiesDialog.AddPage(new BasicDialogPage(Project), "Project", "Project");
        }
        /// <summary>
        /// Override to be notified on a process in which the editor is opened.
        /// </summary>
        protected override void OnOpened()
        {
            // Open1 normally sets mProject first; Create here covers an editor opened without
            // going through Open1.
            if (mProject == null)
            {
                // Open only if Project is not loaded yet.
                mProject = LingoProject.Create(CurrentUrl);
            }
            // Registers this editor as the project's editor so a later close with 'No' can clear
            // it.
            mProject.CurrentEditor = this;
            base.OnOpened();
        }
        protected override void Open1(IUrl url)
        {
            // A project passed in the Url tag is already loaded; the editor works on a deep copy
            // of its XML so edits stay out of the live project document until saved.
            if (url.Tag is LingoProject)
            {
                mProject = url.Tag as LingoProject;
                Document = mProject.Document.CloneNode(true) as XmlDocument;
            }
            else
            {
                // With no project in the tag, the project is loaded from the url and its own
                // document is shared, not copied.
                mProject = LingoProject.Create(CurrentUrl);
                Document = mProject.Document;
            }
        }
        /// <summary>
        /// Is called after the file for this editor was renamed by an external application
        /// </summary>
        public override void OnFileRenamedOutside(RenamedEventArgs e)
        {
            // Do nothing. Editor stays open
        }
        /// <summary>
        /// Override to be notified of successful save 
        /// </summary>
        protected override void OnSaved()
        {
            base.OnSaved();
            // After a save the project rereads its file, so the loaded project matches the saved
            // copy this editor edited.
            mProject.Reload();
        }
        //-------------------------------------------------------------------------------
        //  Implementation
        //-------------------------------------------------------------------------------
        public override object GetDefaultValue(PropertyPath path, object defValue)
        {
            // Project defaults take priority; the base default is used only when the project
            // returns null.
            object answer = mProject.GetDefaultValue(path, defValue);
            if (answer != null) return answer;
            return base.GetDefaultValue(path, defValue);
        }
        public override void SetProperty(PropertyPath path, object value)
        {
            base.SetProperty(path, value);
        }
        public override object TryGetProperty(PropertyPath path, object defValue)
        {
            return base.TryGetProperty(path, defValue);
        }
        //-------------------------------------------------------------------------------
        // CommandRouting
        //-------------------------------------------------------------------------------
        public override bool OnCommand(CommandContext cc)
        {
            return base.OnCommand(cc);
        }
    }
}
