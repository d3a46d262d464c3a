/*
 * Lets the user edit report details for the current OLM measurement and then hands over to report
 * generation. The measurement is taken from the off-job result service when the view model is
 * built, and UpdateReportData copies its fields into editable properties. Creating a report writes
 * the edited values back into the OLM measurement, saves it over the existing file in the device
 * folder when one is there, and replaces this modal with the report-generation modal. Fiber ID and
 * location are kept as named entries in the measurement's custom ID list.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Easy.MessageHub;
using Ralsanex.Kernos.Optical;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class PdfReportEditViewModel : BaseViewModel
    {
        #region private
        /// <summary>
        /// These names are the keys used to find custom ID entries, both when reading values and
        /// when writing them back. An entry stored under any other name is not found.
        /// </summary>
        private const string FIBER_ID = "Fiber ID";
        private const string LOCATION_A = "Location A";
        /// <summary>
        /// Report names longer than this are cut to the first 100 characters in
        /// PopulateCurrentMeasure.
        /// </summary>
        private const int MAX_REPORT_NAME_LENGTH = 100;
        /// <summary>
        /// These four fields are overwritten by their title getters on every read and only hold the
        /// last resource string returned.
        /// </summary>
        private string pdfReportEdit = string.Empty;
        private string measurementName = string.Empty;
        private string identifiers = string.Empty;
        private string information = string.Empty;
        private readonly ApplicationStates appStates;
        private readonly IOffJobResultService offJobResultService;
        private readonly IOlxStorage olxStorage;
        #endregion

        #region Public
        public ICommand CreatePdfReportCommand { get; }
        public ICommand CancelClickCommand { get; }
        public string TitleCancel => Resources.Resources.Cancel;
        public string TitleReportDetails => Resources.Resources.ReportDetails;
        public string TitleJobId => Resources.Resources.JobId;
        public string TitleOperator => Resources.Resources.Operator;
        public string TitleCustomer => Resources.Resources.Customer;
        public string TitleLocation => Resources.Resources.Location;
        public string TitleFiberId => Resources.Resources.FiberId;
        public string TitleComments => Resources.Resources.Comments;
        public string MeasurementDate => Resources.Resources.MeasurementDate;
        public string Instrument => Resources.Resources.Instrument;
        /// <summary>
        /// The Create label is uppercased on Android, while the section titles below are uppercased
        /// on iOS.
        /// </summary>
        public string TitleCreate
        {
            get
            {
                pdfReportEdit = Resources.Resources.Create;
                return (Device.RuntimePlatform == Device.Android) ? pdfReportEdit.ToUpper() : pdfReportEdit;
            }
        }
        public string TitleMeasurementName
        {
            get
            {
                measurementName = Resources.Resources.Title;
                return (Device.RuntimePlatform == Device.iOS) ? measurementName.ToUpper() : measurementName;
            }
        }
        public string TitleIdentifiers 
        {
            get
            {
                identifiers = Resources.Resources.Identifiers;
                return (Device.RuntimePlatform == Device.iOS) ? identifiers.ToUpper() : identifiers;
            }
        }

        public string TitleInformation
        {
            get
            {
                information = Resources.Resources.AdditionalInformation;
                return (Device.RuntimePlatform == Device.iOS) ? information.ToUpper() : information;
            }
        }

        public string ReportName
        {
            get => Get<string>();
            set => Set(value);
        }

        public string JobIdValue
        {
            get => Get<string>();
            set => Set(value);
        }

        public string OperatorValue
        {
            get => Get<string>();
            set => Set(value);
        }
        public string CustomerValue
        {
            get => Get<string>();
            set => Set(value);
        }
        public string LocationValue
        {
            get => Get<string>();
            set => Set(value);
        }
        public string FiberIdValue
        {
            get => Get<string>();
            set => Set(value);
        }
        public string CommentsValue
        {
            get => Get<string>();
            set => Set(value);
        }

        /// <summary>
        /// Captured once in the constructor, so a later change to the service's CurrentResult is
        /// not reflected here.
        /// </summary>
        public MeasureCore CurrentMeasure
        {
            get => Get<MeasureCore>();
            private set => Set(value);
        }
        public DateTime TestRecordTimestamp
        {
            get => Get<DateTime>();
            private set => Set(value);
        }
        public string InstrumentValue
        {
            get => Get<string>();
            private set => Set(value);
        }

        /// <summary>
        /// Set true in CreatePdfReport and false in CancelClicked.
        /// </summary>
        public bool IsReportInProgress
        {
            get => Get<bool>();
            set => Set(value);
        }

        #endregion

        #region Constructor
        public PdfReportEditViewModel(ApplicationStates appStates,
                                      IOlxStorage olxStorage,
                                      IMessageHub messageHub,
                                      IOffJobResultService offJobResultService) : base(messageHub)
        {
            this.appStates = appStates;
            this.offJobResultService = offJobResultService;
            this.olxStorage = olxStorage;

            CancelClickCommand = new Command(CancelClicked);
            CreatePdfReportCommand = new Command(CreatePdfReport);

            CurrentMeasure = offJobResultService.CurrentResult;
            
            // Runs after CurrentMeasure is assigned, because it reads every value from that
            // measurement.
            UpdateReportData();
        }
        #endregion

        #region Functional

        // When we press the report button
        void CreatePdfReport()
        {
            // Without a measurement or its OLM data the command does nothing, and
            // IsReportInProgress is not set.
            if(CurrentMeasure == null || CurrentMeasure.OlmMeasurement == null)
            {
                return;
            }

            IsReportInProgress = true;
            // Edits must be written into the OLM measurement before it is stored, otherwise the
            // saved file would not contain them.
            PopulateCurrentMeasure();

            // Save changes of OLM file before the PDF creation startMeasurement
            StoreMeasurementOnDevice();

            // The edit modal is popped before the report-generation modal is pushed, so the two
            // are not stacked.
            appStates.PopModalState();
            appStates.PushModalState(ApplicationStates.ModalPage.ReportGeneration);

        }

        // Pressing the cancel button on the report view model
        private void CancelClicked()
        {
            appStates.PopModalState();
            IsReportInProgress = false;
        }


        private void UpdateReportData()
        {
            // With no OLM data every editable property keeps its default, which is null for
            // strings.
            if (CurrentMeasure == null || CurrentMeasure.OlmMeasurement == null)
            {
                return;
            }

            // The report name and timestamp come only from the test record. Without one they stay
            // unset.
            if (CurrentMeasure.TestRecord != null)
            {
                ReportName = CurrentMeasure.TestRecord.Name;
                TestRecordTimestamp = CurrentMeasure.TestRecord.Timestamp;
            }

            // Grab instrument name
            if (offJobResultService.Session != null && offJobResultService.Session.DeviceInformation != null)
            {
                InstrumentValue = offJobResultService.Session.DeviceInformation.Model;
            }

            OperatorValue = CurrentMeasure.OlmMeasurement.OperatorA;
            CommentsValue = CurrentMeasure.OlmMeasurement.Comment;

            // Populate Job Information
            if (CurrentMeasure.OlmMeasurement.JobInformation != null)
            {
                JobIdValue = CurrentMeasure.OlmMeasurement.JobInformation.Id;
                CustomerValue = CurrentMeasure.OlmMeasurement.JobInformation.CustomerName;
            }

            // Populate Custom Identifier values
            if (CurrentMeasure.OlmMeasurement.CustomIDList != null && CurrentMeasure.OlmMeasurement.CustomIDList.Count > 0)
            {
                CustomID fiberIdCustomId = CurrentMeasure.OlmMeasurement.CustomIDList.FirstOrDefault(config => config.Name == FIBER_ID);
                if (fiberIdCustomId != null)
                {
                    FiberIdValue = fiberIdCustomId.Value;
                }

                CustomID locationCustomId = CurrentMeasure.OlmMeasurement.CustomIDList.FirstOrDefault(config => config.Name == LOCATION_A);
                if (locationCustomId != null)
                {
                    LocationValue = locationCustomId.Value;
                }
            }
        }

        /// <summary>
        /// Saves only when the device folder exists, the measurement has a test record, and a file
        /// named after its ResultId is already in that folder. No new file is ever created here.
        /// </summary>
        private void StoreMeasurementOnDevice()
        {
            string deviceFolderPath = offJobResultService.GetActualDevicePath();
            if (!Directory.Exists(deviceFolderPath) || CurrentMeasure.TestRecord == null)
            {
                return;
            }

            string fileName = Path.Combine(deviceFolderPath, CurrentMeasure.TestRecord.ResultId);
            if (!File.Exists(fileName))
            {
                return;
            }

            olxStorage.SaveOlmMeasurement(CurrentMeasure.OlmMeasurement, fileName, true);
        }

        /// <summary>
        /// Ensures the job information and the custom ID list exist so the assignments below cannot
        /// hit null.
        /// </summary>
        private void PopulateCurrentMeasure()
        {
            if (CurrentMeasure.OlmMeasurement.JobInformation == null)
            {
                CurrentMeasure.OlmMeasurement.JobInformation = new JobInformation();
            }

            if (CurrentMeasure.OlmMeasurement.CustomIDList == null)
            {
                CurrentMeasure.OlmMeasurement.CustomIDList = new CustomIDCollection();
            }

            // The name changes only when ReportName differs from the stored metadata name. A
            // 130-character name is cut to its first 100 characters, and ReportName itself is
            // shortened too. An empty name falls back to the test record's name, or keeps the
            // stored name if there is no test record.
            if (string.Compare(ReportName, CurrentMeasure.OlmMeasurement.TestMetadata.Name) != 0)
            {
                if (!string.IsNullOrEmpty(ReportName))
                {
                    if (ReportName.Length > MAX_REPORT_NAME_LENGTH)  ReportName = ReportName.Substring(0, MAX_REPORT_NAME_LENGTH);
                    CurrentMeasure.OlmMeasurement.TestMetadata.Name = ReportName;
                }
                else
                {
                    CurrentMeasure.OlmMeasurement.TestMetadata.Name = CurrentMeasure.TestRecord?.Name ?? CurrentMeasure.OlmMeasurement.TestMetadata.Name;
                }
            }

            // Job ID, operator and customer are written unconditionally, so blank fields replace
            // existing values.
            CurrentMeasure.OlmMeasurement.JobInformation.Id = JobIdValue;
            CurrentMeasure.OlmMeasurement.OperatorA = OperatorValue;
            CurrentMeasure.OlmMeasurement.JobInformation.CustomerName = CustomerValue;
            
            // A missing Fiber ID entry is added at level 0 and a missing Location A entry at level
            // 1. An existing entry has only its value replaced.
            CustomID fiberCustomID = CurrentMeasure.OlmMeasurement.CustomIDList.FirstOrDefault(config => config.Name == FIBER_ID);
            if (fiberCustomID == null)
            {
                fiberCustomID = new CustomID
                {
                    Name = FIBER_ID,
                    Value = FiberIdValue,
                    Level = 0
                };
                CurrentMeasure.OlmMeasurement.CustomIDList.Add(fiberCustomID);
            }
            else
            {
                fiberCustomID.Value = FiberIdValue;
            }

            CustomID locationCustomID = CurrentMeasure.OlmMeasurement.CustomIDList.FirstOrDefault(config => config.Name == LOCATION_A);
            if (locationCustomID == null)
            {
                locationCustomID = new CustomID
                {
                    Name = LOCATION_A,
                    Value = LocationValue,
                    Level = 1
                };
                CurrentMeasure.OlmMeasurement.CustomIDList.Add(locationCustomID);
            }
            else
            {
                locationCustomID.Value = LocationValue;
            }

            CurrentMeasure.OlmMeasurement.Comment = CommentsValue;
        }

        /// <summary>
        /// Makes the invalid-character warning the current popup through the application state.
        /// </summary>
        public void ShowCharInvalidMessage()
        {
            appStates.CurrentPopupPage = ApplicationStates.PopupPage.InvalidCharacterWarningPopup;
        }


        #endregion
    }
}
