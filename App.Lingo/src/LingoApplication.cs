/*
 * Configures and starts a desktop editor application. A subclass of Application supplies fixed
 * branding values (registry root, title, images, release status), and its constructor sets feature
 * flags. InitShared runs the base setup, builds a license controller with public-key resources,
 * trial terms and user-facing text, then sets update checking, bug-report and start-page addresses
 * and the bundled help guides. Main creates the application, calls StartUpShared, and only then
 * hands a new MDI editor to RunEditor.
 */
using System;
using System.Diagnostics;
using System.Text;

using TELTATRO.AppKit;
using B3.CheckForUpdatesKit;
using TELTATRO.CoreKit;
using B3.InstallLingoKit;
using B3.LicensingKit;
using TELTATRO.LingoMdiEditorKit;

namespace App.Lingo {
	public class LingoApplication : Application {
		public override string RegistryRoot {
			[DebuggerStepThrough]
			get { return "Lingo"; }
		}

		public override string Title {
			[DebuggerStepThrough]
			get {
				// The plain title is shown when debug UI is disabled or the build is RTM; any
				// other release status adds the early-experience suffix.
				if (GlobalVariables.DisableDebugUI || ReleaseStatus == ReleaseStatus.RTM) 
					return "TorbeTra Lingo V5";
				return "TorbeTra Lingo V5 (Early Experience)";
			}
		}

		public override string AboutImageFile {
			[DebuggerStepThrough]
			get { return "resources:Images/About.bmp"; }
		}

		public override string SplashImageFile {
			[DebuggerStepThrough]
			get { return "resources:Images/About.bmp"; }
		}

		public override ReleaseStatus ReleaseStatus {
			get { return ReleaseStatus.RTM; }
		}

		public LingoApplication() {
			RunSplash = true;
			SupportsLocalization = true;
			SupportsLocalizationEditor = true;
			SqlServerCompactDependency = Dependency.Required;
			Branding.Name = Brand.Lingo;
			// An expiry date is only assigned for non-RTM builds, so an RTM build gets none from
			// this constructor.
			if (ReleaseStatus != ReleaseStatus.RTM)
				ExpiresOn = new DateTime(2011, 10, 10);
			GlobalVariables.IsDitaEditingSupported = true;
		}

		protected override void RegisterFileExtensions() {
			LingoFileExtensions.Install();
		}

		protected override void InitShared() {
			// The base setup runs first, so any property it sets that is also assigned below ends
			// up with the value set here.
			base.InitShared();
			Url licensePublicKey = new Url("resources:License/License/Public.xml");
			Url registrationPublicKey = new Url("resources:License/Registration/Public.xml");
			Url subscriptionPublicKey = new Url("resources:License/LingoSubscription/Public.xml");
			WizardIcon = new Url("resources:Images/LingoWizard.ico");

			Icon = ApplicationResources.Shared.GetSharedIcon(typeof(TELTATRO.LingoMdiEditorApi.Resources), "Application.Icon");

			// The same instance is stored in the LicenseController property and filled through the
			// local variable, so the later assignments made through the property change this same
			// object.
			LicenseController licenseController = new LicenseController();
			LicenseController = licenseController;
			licenseController.ListenPort = 7281;
			licenseController.PublicKey = licensePublicKey;
			licenseController.RegistrationPublicKey = registrationPublicKey;
			licenseController.SubscriptionPublicKey = subscriptionPublicKey;
			licenseController.ECommercePage = "https://www.vendor.example/store/addskutocart.aspx?sku=PLIDNEN";
			licenseController.WizardIcon = WizardIcon;


			// AppendLine adds a newline after each entry, so the empty entries produce blank lines
			// and the text ends with a blank line.
			StringBuilder benefits = new StringBuilder();
			benefits.AppendLine("Until you register your copy of Lingo, you will be unable to take advantage of the following:");
			benefits.AppendLine("");
			benefits.AppendLine("- Contacting TorbeTra’s technical support team for assistance");
			benefits.AppendLine("- Receiving important notifications about product upgrades");
			benefits.AppendLine("");
			LicenseController.RegisterBenefits = benefits.ToString();

			StringBuilder trial = new StringBuilder();
			trial.AppendLine("In Trial mode, translated content will be scrambled by randomly altering letters on export.");
			LicenseController.TrialLimitations = trial.ToString();

			// Non-RTM builds get a trial length of 40, RTM builds 30.
			if (ReleaseStatus != ReleaseStatus.RTM)
				licenseController.TrialLength = 40;
			else
				licenseController.TrialLength = 30;
			licenseController.TrialVersion = 18;
			licenseController.KeyVersion = "5";
			GlobalVariables.ApplicationReleaseDate = new DateTime(2011, 09, 01);

			// The update checker receives the same registry root the application reports.
			CheckForUpdatesController = new CheckForUpdatesController(RegistryRoot);

            // The bug-report and start-page addresses are chosen by release status, in step with
            // the title and trial length above.
            if (ReleaseStatus != ReleaseStatus.RTM)
            {
                DebugReportUrl = new Url("http://www.vendor.example/bugs/submit.aspx?p=Lingo&v=5.0%20Beta");
                StartPageUrl = new Url("http://register.vendor.example/StartPage/Lingo/Beta_5.0/TorbeTraLingo.xml");
            }
            else
            {
                DebugReportUrl = new Url("http://www.vendor.example/bugs/submit.aspx?p=Lingo&v=5.1%20RTM");
                StartPageUrl = new Url("http://register.vendor.example/StartPage/Lingo/RTM_5.0/TorbeTraLingo.xml");
            }

			GettingStartedGuideUrl = new Url("resources:Guides/LingoGettingStartedGuide.pdf");

			VideoTutorialsUrl = new Url("resources:Lingo.mchelpf/Content/Quick_Start_Video_Tutorials/Quick_Start_Video_Tutorials_Lingo.htm");
			UserForumsUrl = new Url("http://forums.vendor.example/");

			// The five guides are added in this order; the getting started guide is also the one
			// GettingStartedGuideUrl points to.
			HelpGuides.Add(Url.CreateWithTitle("resources:Guides/LingoQuickGuide.pdf", "Quick Guide"));
			HelpGuides.Add(Url.CreateWithTitle("resources:Guides/LingoGettingStartedGuide.pdf", "Getting Started Guide"));
			HelpGuides.Add(Url.CreateWithTitle("resources:Guides/LingoWhatsNewGuide.pdf", "What’s New Guide"));
			HelpGuides.Add(Url.CreateWithTitle("resources:Guides/LingoKeyFeaturesGuide.pdf", "Key Features Guide"));
			HelpGuides.Add(Url.CreateWithTitle("resources:Guides/LingoShortcuts.pdf", "Shortcuts"));
		}

		/// <summary>
		/// Main must run on a single-threaded apartment thread, as COM-based Windows UI components
		/// require.
		/// </summary>
		[STAThread]
		static void Main() {
			new LingoApplication().StartUpShared();
			Application.Shared.RunEditor(new LingoMdiEditor());
		}
	}
}
