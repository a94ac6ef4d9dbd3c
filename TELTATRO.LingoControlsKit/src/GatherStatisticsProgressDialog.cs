/*
 * Computes statistics for a project and shows progress while it runs. The constructors store the
 * project, the translation memory and an optional list of files. Do builds a
 * GatherStatisticsController from these and the dialog's execution context, runs it, then reports
 * completion through the status line, the log and a confirmation prompt. Report exposes the
 * controller's XML result once Do has run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using TELTATRO.LingoProjectKit;

namespace TELTATRO.LingoControlsKit
{
    public class GatherStatisticsProgressDialog :
        GenerateDialog
    {
        #region Public Properties
        public XmlDocument Report
        {
            get
            {
                // Controller is only assigned in Do, so before Do runs the report is null instead
                // of throwing.
                if (Controller == null)
                {
                    return null;
                }
                return Controller.Report;
            }
        }

        protected GatherStatisticsController Controller { get; set; }
        /// <summary>
        /// Null when the two-argument constructor is used; it is passed to the controller
        /// unchanged.
        /// </summary>
        protected IEnumerable<IUrl> FilesToExamine { get; set; }

        /// <summary>
        /// Required by GenerateDialog
        /// </summary>
        protected override string ReportTitle { get { return "Compute Statistics"; } }

        /// <summary>
        /// Required by GenerateDialog
        /// </summary>
        protected override string LogDescription
        {
            get
            {
                // Falls back to generic wording when no project was supplied.
                if (Project == null)
                {
                    return "Calculated the current progress of the project";
                }
                return string.Format("Calculated the current progress of {0}", Project.SourceUrl.ToUIString());
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Chains to the three-argument constructor with no file list.
        /// </summary>
        public GatherStatisticsProgressDialog(LingoProject p, ITranslationMemoryController tm)
            : this(p, tm, null)
        { }

        public GatherStatisticsProgressDialog(LingoProject p, ITranslationMemoryController tm, IEnumerable<IUrl> files)
        {
            Project = p;
            TranslationMemory = tm;
            FilesToExamine = files;
        }
        #endregion

        #region Event Handlers
        #region FormStyleDialog Overrides
        /// <summary>
        /// These overrides only defer to the base class and add no behaviour.
        /// </summary>
        protected override bool OnControlClicked(Control c)
        {
            return base.OnControlClicked(c);
        }

        protected override void OnDialogInit(EventArgs e)
        {
            base.OnDialogInit(e);
        }

        protected override void OnDialogVisible(EventArgs e)
        {
            base.OnDialogVisible(e);
        }

        protected override void OnUpdateUI(Control c)
        {
            base.OnUpdateUI(c);
        }
        #endregion
        #endregion

        /// <summary>
        /// Compute the statistics report
        /// </summary>
        public override void Do()
        {
            // A fresh controller is built on each call, so running Do again replaces the earlier
            // report.
            Controller = new GatherStatisticsController(Project, TranslationMemory);
            Controller.GatheredFiles = FilesToExamine;
            // The files and context are assigned before Process so that the run uses them.
            Controller.ExecContext = ExecContext;
            Controller.Process();

            ExecContext.SetStatus("Done.");
            string message = "Finished calculating statistics.";
            ExecContext.LogStandard(message);

            // The user is prompted only after the status and log entries are written.
            UA.ConfirmOK(message);
        }
    }
}
