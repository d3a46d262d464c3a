/*
 * Declares storage around a UserPreferencesModel. Load takes a model, and the property exposes it.
 * There is one Change method per setting, each taking the new value, with Save and SaveModel as
 * separate save calls. Most Change methods take typed values, but ChangeAutoNavigateType takes an
 * int rather than AutoNavigateType.
 */
namespace Ralsanex.Fip.Models.UserPreferences
{
	public interface IUserPreferencesStorage
	{
		void Load(UserPreferencesModel userPreferencesModel);
		UserPreferencesModel UserPreferencesModel { get; }

		void Save();
		void SaveModel();

		void ChangeAnalytics(bool value);
		void ChangeAutoConnectType(AutoConnectType value);
		void ChangeAutoNavigateType(int value);
		void ChangeAutoCreatePdf(bool value);
		void ChangeAutoSave(bool value);
		void ChangeAutoSaveIfFail(bool value);
		void ChangeAutoSaveIfPass(bool value);
		void ChangeCaptureOverviewDelay(int value);
		void ChangeClearPowerMeterResultsOnLive(bool value);
		void ChangeDefaultFileFolder(string value);
		void ChangeDisplayAnalysisError(bool value);
		void ChangeDisplayPowerMeterControls(bool value);
		void ChangeHighResolution(bool value);
		void ChangeIncludeMultiFiberOverlay(bool value);
		void ChangeLocation(bool value);
		void ChangeMfConnectorTipType(MfConnectorTipType value);
		void ChangePreferredFileFormat(string value);
		void ChangeReportFileType(ReportFileType value);
		/// <summary>
		/// Report sections are set separately for each report file format, each as a combination of
		/// ReportSection flags.
		/// </summary>
		void ChangeReportSectionsPdf(ReportSection value);
		void ChangeReportSectionsHtml(ReportSection value);
		void ChangeReportSectionsMhtml(ReportSection value);
		void ChangeReportSectionsXml(ReportSection value);
		void ChangeStopOnFirstFail(bool value);
		void ChangeWarnUserFirmwareUpdateIsRecommended(bool value);
		void ChangeWarnUserSoftwareUpdateIsRecommended(bool value);
	}
}
