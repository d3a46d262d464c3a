/*
 * Lets the user edit the report details of the current off-job measurement and then hands off to
 * report generation. The constructor takes CurrentMeasure from IOffJobResultService and copies its
 * job, operator, comments, fiber ID and location into bindable string properties through
 * UpdateReportData. On create, PopulateCurrentMeasure writes those properties back into the same
 * OlmMeasurement object, StoreMeasurementOnDevice saves it over its existing result file, and the
 * modal state is swapped to ReportGeneration. Cancel only pops the modal state, so edits left in
 * the properties are not written to the measurement.
 */
using Easy.MessageHub;
using Ralsanex.Kernos.Optical;
using Ralsanex.Olx.Core;
using Ralsanex.Olx.Core.Models;
using Ralsanex.TestFlow.Plugin.OLX.Interaction;
using Ralsanex.TestFlow.Plugin.OLX.Services;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base;
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels
{
    public class PdfReportEditViewModel : BaseViewModel
    {
        private readonly ApplicationStates appStates;
        private readonly IOffJobResultService offJobResultService;
        private readonly IOlxStorage olxStorage;

        /// <summary>
        /// These fields only cache the last resource string read by the title getters below, and
        /// nothing else in the class reads them.
        /// </summary>
        private string pdfReportEdit = string.Empty;
        private string measurementName = string.Empty;
        private string identifiers = string.Empty;
        private string information = string.Empty;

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
        public string TitleCreate
        {
            get
            {
                // Create is upper-cased on Android, while the three section titles below are
                // upper-cased on iOS. Each getter rereads the resource on every access.
                pdfReportEdit = Resources.Resources.Create;
                return Device.RuntimePlatform == Device.Android ? pdfReportEdit.ToUpper() : pdfReportEdit;
            }
        }
        public string TitleMeasurementName
        {
            get
            {
                measurementName = Resources.Resources.Title;
                return Device.RuntimePlatform == Device.iOS ? measurementName.ToUpper() : measurementName;
            }
        }
        public string TitleIdentifiers
        {
            get
            {
                identifiers = Resources.Resources.Identifiers;
                return Device.RuntimePlatform == Device.iOS ? identifiers.ToUpper() : identifiers;
            }
        }
        public string TitleInformation
        {
            get
            {
                information = Resources.Resources.AdditionalInformation;
                return Device.RuntimePlatform == Device.iOS ? information.ToUpper() : information;
            }
        }

        public string MeasurementName
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        public string JobIdValue
        {
            get
            {
                return Get<string>();
            }
            set
            {
                Set(value);
            }
        }
        public string OperatorValue
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        public string CustomerValue
        {
            get { return Get<string>(); }
            set
            {
                Set(value);
            }
        }
        public string LocationValue
        {
            get { return Get<string>(); }
            set
            {
                Set(value);
            }
        }
        public string FiberIdValue
        {
            get
            {
                return Get<string>();
            }
            set
            {
                Set(value);
            }
        }
        public string CommentsValue
        {
            get { return Get<string>(); }
            set
            {
                Set(value);
            }
        }

        /// <summary>
        /// Only the constructor sets this, so the editor works on the result the service held at
        /// construction. A later change of offJobResultService.CurrentResult is not picked up.
        /// </summary>
        public MeasureCore CurrentMeasure
        {
            get { return Get<MeasureCore>(); }
            private set
            {
                Set(value);
            }
        }

        /// <summary>
        /// TestRecordTimestamp, InstrumentValue and MeasurementName are filled for display.
        /// PopulateCurrentMeasure does not write any of them back to the measurement.
        /// </summary>
        public DateTime TestRecordTimestamp
        {
            get { return Get<DateTime>(); }
            private set { Set(value); }
        }

        public string InstrumentValue
        {
            get { return Get<string>(); }
            private set
            {
                Set(value);
            }
        }

        /// <summary>
        /// CreatePdfReport sets this to true and CancelClicked sets it to false. CreatePdfReport
        /// does not reset it afterwards.
        /// </summary>
        public bool IsReportInProgress
        {
            get { return Get<bool>(); }
            set
            {
                Set(value);
            }
        }

        public PdfReportEditViewModel(ApplicationStates appStates, IOlxStorage olxStorage, IMessageHub messageHub, IOffJobResultService offJobResultService)
            : base(messageHub)
        {
            this.appStates = appStates;
            this.offJobResultService = offJobResultService;
            this.olxStorage = olxStorage;

            CancelClickCommand = new Command(CancelClicked);
            CreatePdfReportCommand = new Command(CreatePdfReport);

            // CurrentMeasure must be assigned before UpdateReportData, which reads it. If the
            // service has no result, or the result has no OlmMeasurement, every value property is
            // left unset.
            CurrentMeasure = this.offJobResultService.CurrentResult;
            UpdateReportData();
        }

        /// <summary>
        /// Creates a pdf report for the given measurement.
        /// </summary>
        private void CreatePdfReport()
        {
            // This is the same guard as in UpdateReportData. PopulateCurrentMeasure relies on it,
            // because it dereferences OlmMeasurement without checking.
            if (CurrentMeasure == null || CurrentMeasure.OlmMeasurement == null)
            {
                return;
            }

            // The edited values are written into the measurement before it is saved, so the stored
            // file carries the edits. The edit modal is popped before ReportGeneration is pushed,
            // so generation replaces it rather than stacking on top. Navigation happens even when
            // StoreMeasurementOnDevice skips saving.
            IsReportInProgress = true;
            PopulateCurrentMeasure();
            StoreMeasurementOnDevice();

            appStates.PopModalState();
            appStates.PushModalState(ApplicationStates.ModalPage.ReportGeneration);
        }

        /// <summary>
        /// Cancels the click for going to ReportGeneration.
        /// </summary>
        private void CancelClicked()
        {
            // This pops the modal without calling PopulateCurrentMeasure, so the measurement keeps
            // its original values.
            appStates.PopModalState();
            IsReportInProgress = false;
        }

        /// <summary>
        /// Updates the report details view.
        /// </summary>
        private void UpdateReportData()
        {
            if (CurrentMeasure == null || CurrentMeasure.OlmMeasurement == null)
            {
                return;
            }

            // A missing TestRecord only leaves the name and timestamp unset, and the remaining
            // fields are still loaded.
            if (CurrentMeasure.TestRecord != null)
            {
                MeasurementName = CurrentMeasure.TestRecord.Name;
                TestRecordTimestamp = CurrentMeasure.TestRecord.Timestamp;
            }

            // The instrument model comes from the active session's device information, not from
            // the measurement itself.
            if (offJobResultService.Session != null && offJobResultService.Session.DeviceInformation != null)
            {
                InstrumentValue = offJobResultService.Session.DeviceInformation.Model;
            }

            OperatorValue = CurrentMeasure.OlmMeasurement.OperatorA;
            CommentsValue = CurrentMeasure.OlmMeasurement.Comment;

            // JobInformation may be null here. In that case PopulateCurrentMeasure creates one
            // before writing back.
            if (CurrentMeasure.OlmMeasurement.JobInformation != null)
            {
                JobIdValue = CurrentMeasure.OlmMeasurement.JobInformation.Id;
                CustomerValue = CurrentMeasure.OlmMeasurement.JobInformation.CustomerName;
            }

            if (CurrentMeasure.OlmMeasurement.CustomIDList != null && CurrentMeasure.OlmMeasurement.CustomIDList.Count > 0)
            {
                // Entries are matched by comparing Name with the current FiberId and LocationA
                // resource strings. The first match wins, and an entry stored under any other
                // string is not found.
                var fiberIdConfig = CurrentMeasure.OlmMeasurement.CustomIDList.FirstOrDefault(config => config.Name == Resources.Resources.FiberId);
                if (fiberIdConfig != null)
                {
                    FiberIdValue = fiberIdConfig.Value;
                }

                var locationIdConfig = CurrentMeasure.OlmMeasurement.CustomIDList.FirstOrDefault(config => config.Name == Resources.Resources.LocationA);
                if (locationIdConfig != null)
                {
                    LocationValue = locationIdConfig.Value;
                }
            }
        }

        /// <summary>
        /// Stores the measurement on the device for future use.
        /// </summary>
        private void StoreMeasurementOnDevice()
        {
            // Saving only overwrites an existing result file. It is skipped when the device folder
            // or the file named by ResultId is missing, and the caller is not told either way.
            var offJobResultPath = offJobResultService.GetActualDevicePath();
            if (!Directory.Exists(offJobResultPath))
            {
                return;
            }

            // The result file is named by the test record's ResultId, so saving is skipped when
            // there is no test record.
            if (CurrentMeasure.TestRecord == null)
            {
                return;
            }

            // ResultId is used directly as the file name inside the device folder, with no
            // extension added.
            var offJobResultSamplePathName = Path.Combine(offJobResultPath, CurrentMeasure.TestRecord.ResultId);
            if (!File.Exists(offJobResultSamplePathName))
            {
                return;
            }

            olxStorage.SaveOlmMeasurement(CurrentMeasure.OlmMeasurement, offJobResultSamplePathName, true);
        }

        /// <summary>
        /// Populates the current measure.
        /// </summary>
        private void PopulateCurrentMeasure()
        {
            // Precondition: CurrentMeasure and its OlmMeasurement are non-null, which
            // CreatePdfReport checks before calling. A missing JobInformation or CustomIDList is
            // created first so that the writes below cannot hit null.
            if (CurrentMeasure.OlmMeasurement.JobInformation == null)
            {
                CurrentMeasure.OlmMeasurement.JobInformation = new JobInformation();
            }

            if (CurrentMeasure.OlmMeasurement.CustomIDList == null)
            {
                CurrentMeasure.OlmMeasurement.CustomIDList = new CustomIDCollection();
            }

            // Values are copied as they are, so an empty or null property overwrites the stored
            // value.
            CurrentMeasure.OlmMeasurement.JobInformation.Id = JobIdValue;
            CurrentMeasure.OlmMeasurement.OperatorA = OperatorValue;
            CurrentMeasure.OlmMeasurement.JobInformation.CustomerName = CustomerValue;

            // This updates an existing entry or adds a new one, matched by name. The first entry
            // named FiberId gets the new value; otherwise a new entry is appended with Level 0.
            // Any later entry with the same name is left unchanged.
            var fiberIdConfig = CurrentMeasure.OlmMeasurement.CustomIDList.FirstOrDefault(config => config.Name == Resources.Resources.FiberId);
            if (fiberIdConfig == null)
            {
                fiberIdConfig = new CustomID { Name = Resources.Resources.FiberId, Value = FiberIdValue, Level = 0 };
                CurrentMeasure.OlmMeasurement.CustomIDList.Add(fiberIdConfig);
            }
            else
            {
                fiberIdConfig.Value = FiberIdValue;
            }

            var locationIdConfig = CurrentMeasure.OlmMeasurement.CustomIDList.FirstOrDefault(config => config.Name == Resources.Resources.LocationA);
            if (locationIdConfig == null)
            {
                // Location follows the same update-or-add pattern as the fiber ID, but a new entry
                // gets Level 1.
                locationIdConfig = new CustomID { Name = Resources.Resources.LocationA, Value = LocationValue, Level = 1 };
                CurrentMeasure.OlmMeasurement.CustomIDList.Add(locationIdConfig);
            }
            else
            {
                locationIdConfig.Value = LocationValue;
            }

            CurrentMeasure.OlmMeasurement.Comment = CommentsValue;
        }
    }
}
