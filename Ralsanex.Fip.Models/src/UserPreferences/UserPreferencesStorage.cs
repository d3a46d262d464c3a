/*
 * Moves user settings between a UserPreferencesModel and a preferences repository, storing every
 * setting as its own field under one shared group name. Load fills a given model from the stored
 * fields and adopts it as the current model; each Change method sets one property of the current
 * model and writes its field; SaveModel pushes the whole current model by calling all the Change
 * methods in turn. Enum settings travel as their int value in both directions.
 */
using System;

namespace Ralsanex.Fip.Models.UserPreferences
{
    /// <summary>
    /// Keeps the preferences model in the preferences repository, one field per setting under the
    /// UserPreferenceSettings names; each change is written at once.
    /// </summary>
    public class UserPreferencesStorage : IUserPreferencesStorage
    {
        /// <summary>
        /// Every Read and Write passes this as the group name, so the fields are told apart only by
        /// their UserPreferenceSettings names.
        /// </summary>
        public const string PreferenceName = "UserPreferences";

        private readonly IPreferencesRepository _repository;

        public UserPreferencesStorage(IPreferencesRepository repository)
        {
            _repository = repository;
            // A model with the built-in defaults exists from the start, so Change methods and
            // SaveModel work before any Load, but until Load runs nothing in it comes from the
            // repository.
            UserPreferencesModel = new UserPreferencesModel();
        }

        /// <summary>
        /// Load swaps in the model it was given, so anyone holding the earlier model no longer sees
        /// later changes made through this storage.
        /// </summary>
        public UserPreferencesModel UserPreferencesModel { get; private set; }

        /// <summary>
        /// Reads every stored setting into the model; a setting never stored keeps the model's value.
        /// </summary>
        public void Load(UserPreferencesModel userPreferencesModel)
        {
            // Each read passes the model's current value as fallback, and the model is changed in
            // place one field at a time; a null model throws NullReferenceException at the first
            // read, before the current model is replaced.
            var m = userPreferencesModel;
            m.Analytics = Read(UserPreferenceSettings.UseAnalytics, m.Analytics);
            // The stored int is cast back to the enum without a range check, so a stored number
            // that names no AutoConnectType member still becomes that enum value; the same holds
            // for every enum read below.
            m.AutoConnectType = (AutoConnectType)Read(UserPreferenceSettings.AutoConnectType, (int)m.AutoConnectType);
            m.AutoNavigateType = (AutoNavigateType)Read(UserPreferenceSettings.AutoNavigateType, (int)m.AutoNavigateType);
            m.AutoCreatePdf = Read(UserPreferenceSettings.AutoCreateReport, m.AutoCreatePdf);
            m.AutoSave = Read(UserPreferenceSettings.AutoSave, m.AutoSave);
            m.AutoSaveIfFail = Read(UserPreferenceSettings.AutoSaveIfFail, m.AutoSaveIfFail);
            m.AutoSaveIfPass = Read(UserPreferenceSettings.AutoSaveIfPass, m.AutoSaveIfPass);
            m.CaptureOverviewDelay = Read(UserPreferenceSettings.CaptureOverviewDelay, m.CaptureOverviewDelay);
            m.ClearPowerMeterResultsOnLive = Read(UserPreferenceSettings.ClearPowerMeterResultsOnLive, m.ClearPowerMeterResultsOnLive);
            m.DefaultFileFolder = Read(UserPreferenceSettings.DefaultFileFolder, m.DefaultFileFolder);
            m.DisplayAnalysisError = Read(UserPreferenceSettings.DisplayAnalysisError, m.DisplayAnalysisError);
            m.DisplayPowerMeterControls = Read(UserPreferenceSettings.DisplayPowerMeterControls, m.DisplayPowerMeterControls);
            m.HighResolution = Read(UserPreferenceSettings.HighResolution, m.HighResolution);
            m.IncludeMultiFiberOverlay = Read(UserPreferenceSettings.IncludeMultiFiberOverlay, m.IncludeMultiFiberOverlay);
            // Field and property names differ for a few settings: Location is stored as
            // EnableGeoLocation, AutoCreatePdf as AutoCreateReport, Analytics as UseAnalytics and
            // PreferredFileFormat as PreferredShareFileFormat, so a search by property name misses
            // their fields.
            m.Location = Read(UserPreferenceSettings.EnableGeoLocation, m.Location);
            m.MfConnectorTipType = (MfConnectorTipType)Read(UserPreferenceSettings.MfConnectorTipType, (int)m.MfConnectorTipType);
            m.PreferredFileFormat = Read(UserPreferenceSettings.PreferredShareFileFormat, m.PreferredFileFormat);
            m.ReportFileType = (ReportFileType)Read(UserPreferenceSettings.ReportFileType, (int)m.ReportFileType);
            m.ReportSectionsPdf = (ReportSection)Read(UserPreferenceSettings.ReportSectionsPdf, (int)m.ReportSectionsPdf);
            m.ReportSectionsHtml = (ReportSection)Read(UserPreferenceSettings.ReportSectionsHtml, (int)m.ReportSectionsHtml);
            m.ReportSectionsMhtml = (ReportSection)Read(UserPreferenceSettings.ReportSectionsMhtml, (int)m.ReportSectionsMhtml);
            m.ReportSectionsXml = (ReportSection)Read(UserPreferenceSettings.ReportSectionsXml, (int)m.ReportSectionsXml);
            m.StopOnFirstFail = Read(UserPreferenceSettings.StopOnFirstFail, m.StopOnFirstFail);
            m.WarnUserFirmwareUpdateIsRecommended = Read(UserPreferenceSettings.WarnUserFirmwareUpdateIsRecommended, m.WarnUserFirmwareUpdateIsRecommended);
            m.WarnUserSoftwareUpdateIsRecommended = Read(UserPreferenceSettings.WarnUserSoftwareUpdateIsRecommended, m.WarnUserSoftwareUpdateIsRecommended);
            // From here the caller's model and this storage's current model are the same object,
            // so later Change calls are visible through the caller's reference.
            UserPreferencesModel = m;
        }

        /// <summary>
        /// Flushes the repository without writing any field; each Change method already flushes
        /// after its own write.
        /// </summary>
        public void Save()
        {
            _repository.SaveSettings();
        }

        /// <summary>
        /// Writes the 25 properties of the current model in the same order Load reads them, by
        /// handing each value back to its Change method, which reassigns that same value and writes
        /// the field.
        /// </summary>
        public void SaveModel()
        {
            var m = UserPreferencesModel;
            ChangeAnalytics(m.Analytics);
            ChangeAutoConnectType(m.AutoConnectType);
            // AutoNavigateType alone is passed as int and goes through a range check, so a model
            // holding an undefined value makes SaveModel throw here after Analytics and
            // AutoConnectType are already written and before any later setting is.
            ChangeAutoNavigateType((int)m.AutoNavigateType);
            ChangeAutoCreatePdf(m.AutoCreatePdf);
            ChangeAutoSave(m.AutoSave);
            ChangeAutoSaveIfFail(m.AutoSaveIfFail);
            ChangeAutoSaveIfPass(m.AutoSaveIfPass);
            ChangeCaptureOverviewDelay(m.CaptureOverviewDelay);
            ChangeClearPowerMeterResultsOnLive(m.ClearPowerMeterResultsOnLive);
            ChangeDefaultFileFolder(m.DefaultFileFolder);
            ChangeDisplayAnalysisError(m.DisplayAnalysisError);
            ChangeDisplayPowerMeterControls(m.DisplayPowerMeterControls);
            ChangeHighResolution(m.HighResolution);
            ChangeIncludeMultiFiberOverlay(m.IncludeMultiFiberOverlay);
            ChangeLocation(m.Location);
            ChangeMfConnectorTipType(m.MfConnectorTipType);
            ChangePreferredFileFormat(m.PreferredFileFormat);
            ChangeReportFileType(m.ReportFileType);
            ChangeReportSectionsPdf(m.ReportSectionsPdf);
            ChangeReportSectionsHtml(m.ReportSectionsHtml);
            ChangeReportSectionsMhtml(m.ReportSectionsMhtml);
            ChangeReportSectionsXml(m.ReportSectionsXml);
            ChangeStopOnFirstFail(m.StopOnFirstFail);
            ChangeWarnUserFirmwareUpdateIsRecommended(m.WarnUserFirmwareUpdateIsRecommended);
            ChangeWarnUserSoftwareUpdateIsRecommended(m.WarnUserSoftwareUpdateIsRecommended);
        }

        /// <summary>
        /// Each Change method sets the current model first and writes its field second, so the
        /// model keeps the new value even if the write throws.
        /// </summary>
        public void ChangeAnalytics(bool value) { UserPreferencesModel.Analytics = value; Write(UserPreferenceSettings.UseAnalytics, value); }
        /// <summary>
        /// Enum values are written as int, matching the int that Load reads back.
        /// </summary>
        public void ChangeAutoConnectType(AutoConnectType value) { UserPreferencesModel.AutoConnectType = value; Write(UserPreferenceSettings.AutoConnectType, (int)value); }

        public void ChangeAutoNavigateType(int value)
        {
            // Unlike the other Change methods this one rejects a bad value before changing
            // anything: an int that names no AutoNavigateType member throws
            // ArgumentOutOfRangeException and leaves model and repository as they were.
            if (!Enum.IsDefined(typeof(AutoNavigateType), value))
                throw new ArgumentOutOfRangeException(nameof(value), value, null);

            UserPreferencesModel.AutoNavigateType = (AutoNavigateType)value;
            Write(UserPreferenceSettings.AutoNavigateType, value);
        }

        public void ChangeAutoCreatePdf(bool value) { UserPreferencesModel.AutoCreatePdf = value; Write(UserPreferenceSettings.AutoCreateReport, value); }
        public void ChangeAutoSave(bool value) { UserPreferencesModel.AutoSave = value; Write(UserPreferenceSettings.AutoSave, value); }
        public void ChangeAutoSaveIfFail(bool value) { UserPreferencesModel.AutoSaveIfFail = value; Write(UserPreferenceSettings.AutoSaveIfFail, value); }
        public void ChangeAutoSaveIfPass(bool value) { UserPreferencesModel.AutoSaveIfPass = value; Write(UserPreferenceSettings.AutoSaveIfPass, value); }
        public void ChangeCaptureOverviewDelay(int value) { UserPreferencesModel.CaptureOverviewDelay = value; Write(UserPreferenceSettings.CaptureOverviewDelay, value); }
        public void ChangeClearPowerMeterResultsOnLive(bool value) { UserPreferencesModel.ClearPowerMeterResultsOnLive = value; Write(UserPreferenceSettings.ClearPowerMeterResultsOnLive, value); }
        /// <summary>
        /// String settings are written as given; no check for null or empty is made here or in
        /// ChangePreferredFileFormat.
        /// </summary>
        public void ChangeDefaultFileFolder(string value) { UserPreferencesModel.DefaultFileFolder = value; Write(UserPreferenceSettings.DefaultFileFolder, value); }
        public void ChangeDisplayAnalysisError(bool value) { UserPreferencesModel.DisplayAnalysisError = value; Write(UserPreferenceSettings.DisplayAnalysisError, value); }
        public void ChangeDisplayPowerMeterControls(bool value) { UserPreferencesModel.DisplayPowerMeterControls = value; Write(UserPreferenceSettings.DisplayPowerMeterControls, value); }
        public void ChangeHighResolution(bool value) { UserPreferencesModel.HighResolution = value; Write(UserPreferenceSettings.HighResolution, value); }
        public void ChangeIncludeMultiFiberOverlay(bool value) { UserPreferencesModel.IncludeMultiFiberOverlay = value; Write(UserPreferenceSettings.IncludeMultiFiberOverlay, value); }
        public void ChangeLocation(bool value) { UserPreferencesModel.Location = value; Write(UserPreferenceSettings.EnableGeoLocation, value); }
        public void ChangeMfConnectorTipType(MfConnectorTipType value) { UserPreferencesModel.MfConnectorTipType = value; Write(UserPreferenceSettings.MfConnectorTipType, (int)value); }
        public void ChangePreferredFileFormat(string value) { UserPreferencesModel.PreferredFileFormat = value; Write(UserPreferenceSettings.PreferredShareFileFormat, value); }
        public void ChangeReportFileType(ReportFileType value) { UserPreferencesModel.ReportFileType = value; Write(UserPreferenceSettings.ReportFileType, (int)value); }
        public void ChangeReportSectionsPdf(ReportSection value) { UserPreferencesModel.ReportSectionsPdf = value; Write(UserPreferenceSettings.ReportSectionsPdf, (int)value); }
        public void ChangeReportSectionsHtml(ReportSection value) { UserPreferencesModel.ReportSectionsHtml = value; Write(UserPreferenceSettings.ReportSectionsHtml, (int)value); }
        public void ChangeReportSectionsMhtml(ReportSection value) { UserPreferencesModel.ReportSectionsMhtml = value; Write(UserPreferenceSettings.ReportSectionsMhtml, (int)value); }
        public void ChangeReportSectionsXml(ReportSection value) { UserPreferencesModel.ReportSectionsXml = value; Write(UserPreferenceSettings.ReportSectionsXml, (int)value); }
        public void ChangeStopOnFirstFail(bool value) { UserPreferencesModel.StopOnFirstFail = value; Write(UserPreferenceSettings.StopOnFirstFail, value); }
        public void ChangeWarnUserFirmwareUpdateIsRecommended(bool value) { UserPreferencesModel.WarnUserFirmwareUpdateIsRecommended = value; Write(UserPreferenceSettings.WarnUserFirmwareUpdateIsRecommended, value); }
        public void ChangeWarnUserSoftwareUpdateIsRecommended(bool value) { UserPreferencesModel.WarnUserSoftwareUpdateIsRecommended = value; Write(UserPreferenceSettings.WarnUserSoftwareUpdateIsRecommended, value); }

        /// <summary>
        /// T comes from the fallback, so bools, ints and strings reach the repository as such, and
        /// enum settings arrive here already cast to int.
        /// </summary>
        private T Read<T>(string fieldName, T defaultValue)
        {
            return _repository.ReadPreference(PreferenceName, fieldName, defaultValue);
        }

        private void Write<T>(string fieldName, T value)
        {
            _repository.WritePreference(PreferenceName, fieldName, value);
            // A flush follows every single write, so each change is stored as soon as it is made
            // and SaveModel flushes once per field, 25 times in all.
            _repository.SaveSettings();
        }
    }
}
