namespace Ralsanex.Fip.Resources.Properties.Fip
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The FIP strings (Resources.resx), read in the culture FipResources.Locale sets.
    /// </summary>
    public static class Resources
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Ralsanex.Fip.Resources.Properties.Fip.Resources", typeof(Resources).Assembly);
                }

                return resourceMan;
            }
        }

        public static CultureInfo Culture { get; set; }

        public static string ConnectorMax2 => ResourceManager.GetString("ConnectorMax2", Culture);
        public static string UserPreferences => ResourceManager.GetString("UserPreferences", Culture);
        public static string AutomaticCapture => ResourceManager.GetString("AutomaticCapture", Culture);
        public static string AutoNavigate => ResourceManager.GetString("AutoNavigate", Culture);
        public static string NeverNavigate => ResourceManager.GetString("NeverNavigate", Culture);
        public static string AlwaysNavigate => ResourceManager.GetString("AlwaysNavigate", Culture);
        public static string OnlyOnPassNavigate => ResourceManager.GetString("OnlyOnPassNavigate", Culture);
        public static string MajorFirmwareUpgradeMsgTestFlow => ResourceManager.GetString("MajorFirmwareUpgradeMsgTestFlow", Culture);
        public static string MinorFirmwareUpgradeMsgTestFlow => ResourceManager.GetString("MinorFirmwareUpgradeMsgTestFlow", Culture);
        public static string MajorSoftwareUpgradeMsgTestFlow => ResourceManager.GetString("MajorSoftwareUpgradeMsgTestFlow", Culture);
        public static string TitleIdentification => ResourceManager.GetString("TitleIdentification", Culture);
        public static string General_GetCivicAddress => ResourceManager.GetString("General_GetCivicAddress", Culture);
        public static string General_Cancel => ResourceManager.GetString("General_Cancel", Culture);
        public static string General_InputTheCivicAddressToField => ResourceManager.GetString("General_InputTheCivicAddressToField", Culture);
        public static string AnalysisFailedErrorMessage => ResourceManager.GetString("AnalysisFailedErrorMessage", Culture);
        public static string NoAnalysisResults => ResourceManager.GetString("NoAnalysisResults", Culture);
        public static string NoValue => ResourceManager.GetString("NoValue", Culture);
        public static string AnalysisConfiguration => ResourceManager.GetString("AnalysisConfiguration", Culture);
        public static string ProbeConnectionTitle => ResourceManager.GetString("ProbeConnectionTitle", Culture);
        public static string NoResultTitle => ResourceManager.GetString("NoResultTitle", Culture);
        public static string NoResultDescriptionTestFlow => ResourceManager.GetString("NoResultDescriptionTestFlow", Culture);
        public static string Cancel => ResourceManager.GetString("Cancel", Culture);
        public static string InspectionTitle => ResourceManager.GetString("InspectionTitle", Culture);
        public static string ContinuityAndPolarityTitle => ResourceManager.GetString("ContinuityAndPolarityTitle", Culture);
        public static string ConnectorInformationsTitle => ResourceManager.GetString("ConnectorInformationsTitle", Culture);
        public static string LiveVideo => ResourceManager.GetString("LiveVideo", Culture);
        public static string Measurement => ResourceManager.GetString("Measurement", Culture);
        public static string CaptureInProgress => ResourceManager.GetString("CaptureInProgress", Culture);
        public static string AnalysisInProgress => ResourceManager.GetString("AnalysisInProgress", Culture);
        public static string SaveInProgress => ResourceManager.GetString("SaveInProgress", Culture);
        public static string Capture => ResourceManager.GetString("Capture", Culture);
        public static string Result => ResourceManager.GetString("Result", Culture);
        public static string TestConfigurations => ResourceManager.GetString("TestConfigurations", Culture);
        public static string Pass => ResourceManager.GetString("Pass", Culture);
        public static string Fail => ResourceManager.GetString("Fail", Culture);
        public static string Inconclusive => ResourceManager.GetString("Inconclusive", Culture);
        public static string NoProbeDetected => ResourceManager.GetString("NoProbeDetected", Culture);
        public static string Connect => ResourceManager.GetString("Connect", Culture);
        public static string Close => ResourceManager.GetString("Close", Culture);
    }

    public static class FipResources
    {
        private static string _locale;

        /// <summary>
        /// Two-letter language of the strings, e.g. "fr".
        /// </summary>
        public static string Locale
        {
            get { return _locale; }
            set
            {
                _locale = value;
                Resources.Culture = string.IsNullOrEmpty(value) ? null : new CultureInfo(value);
            }
        }

        public static string Get(string key)
        {
            return Resources.ResourceManager.GetString(key, Resources.Culture) ?? key;
        }
    }
}
