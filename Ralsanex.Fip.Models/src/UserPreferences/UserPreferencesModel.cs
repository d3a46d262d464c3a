/*
 * Holds every user setting as a plain property, with defaults that apply until stored values are
 * read over them: automatic saving in every case, shown analysis errors, location and both update
 * warnings are on, all report sections are included, and reports default to PDF. GetValidConnector
 * adjusts a connector type according to the chosen tip.
 */
namespace Ralsanex.Fip.Models.UserPreferences
{
    /// <summary>
    /// The user's settings as one object; IUserPreferencesStorage changes and keeps them.
    /// </summary>
    public class UserPreferencesModel
    {
        public bool Analytics { get; set; }
        public AutoConnectType AutoConnectType { get; set; }
        public AutoNavigateType AutoNavigateType { get; set; }
        public bool AutoCreatePdf { get; set; }
        /// <summary>
        /// These initial values matter because the storage's Load passes the model's current value
        /// as fallback, so a setting that was never written keeps them.
        /// </summary>
        public bool AutoSave { get; set; } = true;
        public bool AutoSaveIfFail { get; set; } = true;
        public bool AutoSaveIfPass { get; set; } = true;
        public int CaptureOverviewDelay { get; set; }
        public bool ClearPowerMeterResultsOnLive { get; set; }
        public string DefaultFileFolder { get; set; }
        public bool DisplayAnalysisError { get; set; } = true;
        public bool DisplayPowerMeterControls { get; set; }
        public bool HighResolution { get; set; }
        public bool IncludeMultiFiberOverlay { get; set; }
        public bool Location { get; set; } = true;
        public MfConnectorTipType MfConnectorTipType { get; set; }
        public string PreferredFileFormat { get; set; }
        public ReportFileType ReportFileType { get; set; } = ReportFileType.PDF;
        public ReportSection ReportSectionsPdf { get; set; } = ReportSection.All;
        public ReportSection ReportSectionsHtml { get; set; } = ReportSection.All;
        public ReportSection ReportSectionsMhtml { get; set; } = ReportSection.All;
        public ReportSection ReportSectionsXml { get; set; } = ReportSection.All;
        public bool StopOnFirstFail { get; set; }
        public bool WarnUserFirmwareUpdateIsRecommended { get; set; } = true;
        public bool WarnUserSoftwareUpdateIsRecommended { get; set; } = true;

        /// <summary>
        /// A multi-fibre connector captured with the micrometric tip is captured in one step, so it
        /// counts as a single-capture connector.
        /// </summary>
        public ConnectorType GetValidConnector(ConnectorType connector)
        {
            // Example: ThreeCaptures with MicrometricTip gives None; ThreeCaptures with any other
            // tip, or any other connector with any tip, is returned as given.
            if (connector == ConnectorType.ThreeCaptures && MfConnectorTipType == MfConnectorTipType.MicrometricTip)
                return ConnectorType.None;

            return connector;
        }
    }
}
