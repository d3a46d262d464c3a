/*
 * Drives the support screen. Label properties read localized strings, and most commands are page
 * pushes from the command factory to TechSupport, DorlerexWeb, SoftwareAgreement, OpenSoftware and
 * Privacy, while one opens the user guide address. The version row starts as the major.minor part
 * of IApplication.AppVersion. Each DisplayVersion execution reports a tap to a TapsMonitor built
 * with the required count and UpdateBuildVersion as its callback; that callback swaps in the full
 * build version.
 */
using System.Windows.Input;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Services;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Ralsanex.TestFlowNG.ViewModels.Common;

namespace Ralsanex.TestFlowNG.ViewModels.Support
{
    public class SupportViewModel : BaseViewModel
    {
        /// <summary>
        /// The SoftwareVersionNumber setter passes this to ChangeProperty; nameof keeps it equal to
        /// the property name.
        /// </summary>
        public const string softwareVersionNumberPropertyName = nameof(SoftwareVersionNumber);
        /// <summary>
        /// The tap count handed to TapsMonitor together with the UpdateBuildVersion callback.
        /// </summary>
        private const int VersionTapsRequired = 5;
        /// <summary>
        /// The guide file name is appended to this base, and DisplayUserManaulWebPage opens the
        /// joined string.
        /// </summary>
        private const string URL_UserGuideBase = "https://documents.vendor.example/Products/UserGuides/";

        private const string UserGuide_en_v1 = "User_Guide_TFM_English_(2.11.0.1).pdf ";

        private string softwareVersionNumber;
        /// <summary>
        /// Supplies both AppVersion, shown by default, and BuildVersion, shown once
        /// UpdateBuildVersion runs.
        /// </summary>
        private IApplication xamarinApplication;
        /// <summary>
        /// Created in the constructor before DisplayVersion, which is bound directly to its Tapped
        /// method.
        /// </summary>
        private TapsMonitor tapsMonitor;

        public ICommand DisplayTechnicalSupportPage
        {
            get;
            private set;
        }

        public ICommand DisplayUserManaulWebPage
        {
            get;
            private set;
        }

        public ICommand DisplayVersion
        {
            get;
            private set;
        }

        public ICommand DisplayDorlerexWebPage
        {
            get;
            private set;
        }

        public ICommand DisplaySoftwareLicenseAgreement
        {
            get;
            private set;
        }

        public ICommand DisplayOpenSourceLicenseAgreement
        {
            get;
            private set;
        }

        public ICommand DisplayPrivacyPolicy
        {
            get;
            private set;
        }

        public string PageTitle
        {
            get
            {
                return ResourceTestFlowMobile.GENERAL_SUPPORT;
            }
        }

        public string Version
        {
            get
            {
                return ResourceTestFlowMobile.GENERAL_SUPPORT_VERSION;
            }
        }

        public string SoftwareVersion
        {
            get
            {
                return ResourceTestFlowMobile.GENERAL_SUPPORT_SOFTWAREVERSION;
            }
        }

        public string GeneralInfo
        {
            get
            {
                return ResourceTestFlowMobile.GENERAL_SUPPORT_GENERAL_INFORMATION;
            }
        }

        public string TechnicalSupport
        {
            get
            {
                return ResourceTestFlowMobile.DORLEREX_TECHNICAL_SUPPORT;
            }
        }

        public string AboutDorlerex
        {
            get
            {
                return ResourceTestFlowMobile.DORLEREX_ABOUT_DORLEREX;
            }
        }

        public string SoftwareLicenseAgreement
        {
            get
            {
                return ResourceTestFlowMobile.GENERAL_ENDUSER_AGREEMENT;
            }
        }

        public string OpenSourceLicenseAgreement
        {
            get
            {
                return ResourceTestFlowMobile.GENERAL_OPEN_SOURCELICENSES;
            }
        }

        public string PrivacyPolicy
        {
            get
            {
                return ResourceTestFlowMobile.GENERAL_PRIVACY_POLICY;
            }
        }

        public string Guides
        {
            get
            {
                return ResourceTestFlowMobile.GENERAL_SUPPORT_GUIDES;
            }
        }

        public string UserManual
        {
            get
            {
                return ResourceTestFlowMobile.GENERAL_SUPPORT_USER_MANUAL;
            }
        }
        
        /// <summary>
        /// returns the software version number
        /// </summary>
        public string SoftwareVersionNumber
        {
            get
            {
                return softwareVersionNumber;
            }
            set
            {
                ChangeProperty(softwareVersionNumberPropertyName, value, ref softwareVersionNumber);
            }
        }

        public SupportViewModel(CommandFactory commandFactory, IApplication xamarinApplication)
        {
            this.xamarinApplication = xamarinApplication;
            this.tapsMonitor = new TapsMonitor(VersionTapsRequired, UpdateBuildVersion);
            // This must come after xamarinApplication is assigned, because GetSoftwareVersionName
            // reads AppVersion from it.
            this.SoftwareVersionNumber = GetSoftwareVersionName();
            this.DisplayTechnicalSupportPage = commandFactory.GetPushPageCommand(ApplicationStates.Page.TechSupport);
            // The address is built once here, so the opened guide stays fixed for the lifetime of
            // this view model.
            this.DisplayUserManaulWebPage = commandFactory.GetOpenWebPageCommand(URL_UserGuideBase + UserGuide_en_v1);
            this.DisplayDorlerexWebPage = commandFactory.GetPushPageCommand(ApplicationStates.Page.DorlerexWeb);

            this.DisplaySoftwareLicenseAgreement = commandFactory.GetPushPageCommand(ApplicationStates.Page.SoftwareAgreement);

            this.DisplayOpenSourceLicenseAgreement = commandFactory.GetPushPageCommand(ApplicationStates.Page.OpenSoftware);
            this.DisplayPrivacyPolicy = commandFactory.GetPushPageCommand(ApplicationStates.Page.Privacy);

            // Only an execute action is passed, namely the monitor's Tapped method, so every
            // execution counts as one tap.
            this.DisplayVersion = new DelegateCommand(this.tapsMonitor.Tapped);
        }

        /// <summary>
        /// returns the major and minor parts of the application version
        /// </summary>
        private string GetSoftwareVersionName()
        {
            // The result stays empty when AppVersion has no dot; for example, "7" gives an empty
            // version text.
            string result = string.Empty;
            if (xamarinApplication.AppVersion.IndexOf('.') >= 0)
            {
                // For example, "3.4.5" splits into "3", "4" and "5" and yields "3.4"; any parts
                // after the second are dropped.
                var split = xamarinApplication.AppVersion.Split('.');
                // GetUpperBound(0) is the last index, so this checks that the split produced at
                // least two parts.
                if (split.GetUpperBound(0) > 0)
                {
                    result = split[0] + "." + split[1];
                }
                else
                {
                    result = xamarinApplication.AppVersion;
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the full BuildVersion through the property so bindings are notified. Nothing in
        /// this class switches the display back to the short form.
        /// </summary>
        private void UpdateBuildVersion()
        {
            this.SoftwareVersionNumber = xamarinApplication.BuildVersion;
        }
    }
}
