/*
 * Configures one desktop application as a subclass of the shared application base and provides its
 * entry point. Main constructs the application, whose constructor sets splash, localization,
 * branding and dependency options, then calls StartUpShared and hands control to Shared.RunEditor
 * with an MDI editor. The overrides supply the window title, images, release status, file
 * extension registration and the icons and web addresses set in InitShared.
 */
using System;
using System.Diagnostics;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;
using B3.AlignMdiEditorKit;

namespace App.Align
{
    public class AlignApplication : TELTATRO.AppKit.Application
    {
        #region Overrides

        public override String RegistryRoot
        {
            [DebuggerStepThrough]
            get
            {
                return "Align";
            }
        }

        public override String Title
        {
            [DebuggerStepThrough]
            get
            {
                string title = "TorbeTra Align";
                // The beta suffix needs both the debug UI enabled and a non-final release status.
                // ReleaseStatus in this class returns Final, so the title stays unchanged.
                if (GlobalVariables.DisableDebugUI == false)
                {
                    if (ReleaseStatus != ReleaseStatus.Final)
                        title += " (Beta)";
                }

                return title;
            }
        }

        public override string AboutImageFile
        {
            [DebuggerStepThrough]
            get
            {
                return @"resources:Images/AboutAlign.bmp";
            }
        }

        public override string SplashImageFile
        {
            [DebuggerStepThrough]
            get
            {
                return @"resources:Images/AboutAlign.bmp";
            }
        }

        public override ReleaseStatus ReleaseStatus
        {
            get
            {
                return ReleaseStatus.Final;
            }
        }

        #endregion

        #region Construction & Destruction

        public AlignApplication()
        {
            RunSplash = true;
            SupportsLocalization = true;
            SupportsLocalizationEditor = true;

            SqlServerCompactDependency = Dependency.None;

            Branding.Name = Brand.Align;

            // This uses the same ReleaseStatus override, which returns Final, so no expiry date is
            // assigned.
            if (ReleaseStatus != ReleaseStatus.Final)
            {
                ExpiresOn = new DateTime(2011, 9, 10);
            }

            GlobalVariables.IsDitaEditingSupported = true; 
        }

        #endregion

        #region Methods

        protected override void RegisterFileExtensions()
        {
            // This associates the lialign extension with the project document type named here.
            base.RegisterFileExtension("lialign", "B3.AlignProject", "AlignProject");
        }

        #endregion

        #region Initialization

        protected override void InitShared()
        {
            // The base call runs first, so any values it gives these properties are overwritten by
            // the assignments below.
            base.InitShared();

            WizardIcon = new Url(@"resources:Images/AlignWizard.ico");
            Icon = ApplicationResources.Shared.GetSharedIcon(typeof(TELTATRO.AlignMdiEditorApi.Resources), "Application.Icon");

            // Application specific...
            GlobalVariables.ApplicationReleaseDate = new DateTime(2011, 8, 5);

            UserForumsUrl = new Url(@"http://forums.vendor.example/");
            StartPageUrl = new Url(@"http://register.vendor.example/StartPage/Align/RTM_5.0/TorbeTraAlign.xml");
            DebugReportUrl = new Url(@"http://www.vendor.example/bugs/submit.aspx?p=Align&v=5.0");
        }

        #endregion

        /// <summary>
        /// Windows UI and COM components need the entry thread in a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            AlignApplication alignApplication = new AlignApplication();
            // Shared startup finishes before the editor runs.
            alignApplication.StartUpShared();

            Shared.RunEditor(new AlignMdiEditor());
        }
    }
}
