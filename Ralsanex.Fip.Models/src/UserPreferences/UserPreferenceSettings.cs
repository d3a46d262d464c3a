/*
 * Collects constant string keys that name each user preference, so that every caller uses one
 * spelling per setting.
 */
namespace Ralsanex.Fip.Models.UserPreferences
{
	public static class UserPreferenceSettings
	{
		/// <summary>
		/// The key string Analytics is shorter than the member name UseAnalytics; only the string
		/// value is what matches a stored key.
		/// </summary>
		public const string UseAnalytics = "Analytics";
		public const string ApprovedEULA = "ApprovedEULAHash";
		public const string AutoCreateReport = "AutoCreateReport";
		public const string AutoSave = "AutoSave";
		public const string AutoSaveIfFail = "AutoSaveIfFail";
		public const string AutoSaveIfPass = "AutoSaveIfPass";
		public const string AutoConnectType = "AutoConnectType";
		public const string MainActivityRunning = "MainActivityRunning";
		public const string DisplayAnalysisError = "DisplayAnalysisError";
		/// <summary>
		/// The key string Location does not match the member name EnableGeoLocation.
		/// </summary>
		public const string EnableGeoLocation = "Location";
		/// <summary>
		/// The key string is PreferredFileFormat and drops the Share found in the member name.
		/// </summary>
		public const string PreferredShareFileFormat = "PreferredFileFormat";
		public const string StopOnFirstFail = "StopOnFirstFail";
		public const string HighResolution = "HighResolution";
		public const string CaptureOverviewDelay = "CaptureOverviewDelay";
		public const string ClearPowerMeterResultsOnLive = "ClearPowerMeterResultsOnLive";
		public const string DisplayPowerMeterControls = "DisplayPowerMeterControls";
		public const string IncludeMultiFiberOverlay = "IncludeMultiFiberOverlay";
		public const string MfConnectorTipType = "MfConnectorTipType";
		public const string ReportFileType = "ReportFileType";
		/// <summary>
		/// The PDF entry uses the plain ReportSections string while the other formats add a suffix.
		/// Renaming it to match them would change the key used for PDF sections.
		/// </summary>
		public const string ReportSectionsPdf = "ReportSections";
		public const string ReportSectionsHtml = "ReportSectionsHtml";
		public const string ReportSectionsMhtml = "ReportSectionsMhtml";
		public const string ReportSectionsXml = "ReportSectionsXml";
		public const string WarnUserFirmwareUpdateIsRecommended = "WarnUserFirmwareUpdateIsRecommended";
		public const string WarnUserSoftwareUpdateIsRecommended = "WarnUserSoftwareUpdateIsRecommended";
		public const string DefaultFileFolder = "DefaultFileFolder";
		public const string LastUsedFipSerialNumber = "LastUsedFipSerialNumber";
		public const string AutoNavigateType = "AutoNavigateType";
		public const string SampleFileCreated = "SampleFileCreated";
	}
}
