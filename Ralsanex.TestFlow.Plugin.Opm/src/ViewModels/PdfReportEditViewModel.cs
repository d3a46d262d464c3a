/*
 * Lets the user edit the report details of the current off-job measurement and write them back
 * before a PDF report is made. The constructor takes the service's current result and copies the
 * record name, timestamp, device model and serial, operators, job information and three named
 * custom fields into bindable properties. The create command copies the edited properties back
 * into the measurement, overwrites its existing file on the device when one is found, and swaps
 * this modal for the report generation modal. Cancel only closes the modal. The title properties
 * return localized labels, upper-cased depending on the platform.
 */
namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels
{
    using Commands;
    using Easy.MessageHub;
    using Ralsanex.Opm.Core;
    using Ralsanex.TestFlow.Plugin.Opm.Model;
    using Ralsanex.TestFlow.Plugin.Opm.Navigation;
    using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
    using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;
    using System;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;
    using Xamarin.Forms;
    using Resources = Ralsanex.TestFlow.Plugin.Opm.Resources.Resources;

    /// <summary>
    /// Edit form for the report fields. It writes the values back into the current measurement,
    /// saves it and moves on to report generation.
    /// </summary>
    public class PdfReportEditViewModel : BaseViewModel
    {
        #region String Titles
        /// <summary>
        /// These four backing strings are reassigned from the resources on every get, so they only
        /// hold the text last read.
        /// </summary>
        private string pdfReportEdit = string.Empty;
        private string measurementName = string.Empty;
        private string identifiers = string.Empty;
        private string information = string.Empty;
        /// <summary>
        /// Both commands are created in the constructor and wrap parameterless actions.
        /// </summary>
        public ICommand CreatePdfReportCommand { get; }
        public ICommand CancelClickCommand { get; }
        public string TitleCancel => Resources.Cancel;
        public string TitleReportDetails => Resources.ReportDetails;
        public string TitleJobId => Resources.JobId;
        public string TitleOperator => Resources.Operator;
        public string TitleOperatorB => Resources.OperatorB;
        public string TitleCustomer => Resources.Customer;
        public string TitleLocation => Resources.Location;
        public string TitleLocationB => Resources.LocationB;
        public string TitleFiberId => Resources.FiberId;
        public string TitleComments => Resources.Comments;
        /// <summary>
        /// These two return label text, not data; the values shown beside them come from
        /// TestRecordTimestamp and UnitModelValue.
        /// </summary>
        public string MeasurementDate => Resources.MeasurementDate;
        public string UnitModelName => Resources.UnitModel;
        public string TitleCreate
        {
            get
            {
                pdfReportEdit = Resources.Create;
                // Android shows this button label in upper case, while the section titles below
                // are upper-cased on iOS only.
                return Device.RuntimePlatform == Device.Android ? pdfReportEdit.ToUpper() : pdfReportEdit;
            }


        }
        /// <summary>
        /// Section titles are upper-cased only on iOS, so a label such as "Identifiers" reads
        /// "IDENTIFIERS" there and stays unchanged on Android.
        /// </summary>
        public string TitleMeasurementName
        {
            get
            {
                measurementName = Resources.Title;
                return Device.RuntimePlatform == Device.iOS ? measurementName.ToUpper() : measurementName;
            }
        }
        public string TitleIdentifiers
        {
            get
            {
                identifiers = Resources.Identifiers;
                return Device.RuntimePlatform == Device.iOS ? identifiers.ToUpper() : identifiers;
            }
        }
        public string TitleInformation
        {
            get
            {
                information = Resources.AdditionalInformation;
                return Device.RuntimePlatform == Device.iOS ? information.ToUpper() : information;
            }
        }
        #endregion
        #region public variables
        /// <summary>
        /// The editable fields are bound from the form, filled by UpdateReportData, and read back
        /// by PopulateCurrentMeasure when Create is pressed.
        /// </summary>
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
        public string OperatorBValue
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
        public string LocationBValue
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
        /// Set only in the constructor, so every prefill, edit and save in this form works on the
        /// same measurement.
        /// </summary>
        public MeasureCore CurrentMeasure
        {
            get => Get<MeasureCore>();
            private set => Set(value);
        }

        /// <summary>
        /// The timestamp, unit model and serial are filled by UpdateReportData only and are never
        /// written back into the measurement.
        /// </summary>
        public DateTime TestRecordTimestamp
        {
            get => Get<DateTime>();
            private set => Set(value);
        }

        public string UnitModelValue
        {
            get => Get<string>();
            private set => Set(value);
        }

        /// <summary>
        /// Set to true once Create passes its guard and back to false on Cancel.
        /// </summary>
        public bool IsReportInProgress
        {
            get => Get<bool>();
            set => Set(value);
        }

        public string UnitSerialName => Resources.UnitSerialName;

        public string UnitSerialNumber
        {
            get => Get<string>();
            private set => Set(value);
        }
        #endregion
        /// <summary>
        /// appStates drives modal and popup navigation, offJobResultService supplies the current
        /// result, the session and the device folder, and opmStorage writes the measurement file.
        /// </summary>
        private readonly ApplicationStates appStates;
        private readonly IOffJobResultService offJobResultService;
        private readonly IOpmStorage opmStorage;
        /// <summary>
        /// These names key the custom fields inside the measurement metadata. Reading and writing
        /// must use the same strings to find existing entries.
        /// </summary>
        private const string FIBER_ID = "Fiber ID";
        private const string LOCATION_A = "Location A";
        private const string LOCATION_B = "Location B";
        private const int MAX_REPORT_NAME_LENGTH = 100;

        /// <summary>
        /// The assignment of CurrentMeasure must come before UpdateReportData, which returns at
        /// once when it is null.
        /// </summary>
        public PdfReportEditViewModel(
            ApplicationStates appStates,
            IOpmStorage opmStorage,
            IMessageHub messageHub,
            IOffJobResultService offJobResultService)
            : base(messageHub)
        {
            this.appStates = appStates;
            this.offJobResultService = offJobResultService;
            this.opmStorage = opmStorage;
            CancelClickCommand = new Command(new Action(CancelClicked));
            CreatePdfReportCommand = new Command(new Action(CreatePdfReport));
            // The measurement is captured once at construction, so later result changes do not
            // reach this form.
            CurrentMeasure = offJobResultService.CurrentResult;
            // With no measurement, or one without OpmMeasurement, every field is left unfilled.
            UpdateReportData();
        }

        private void CreatePdfReport()
        {
            // Without a measurement there is nothing to save, and the modal stays open.
            if (CurrentMeasure == null|| CurrentMeasure.OpmMeasurement == null)
            {
                return;
            }
            // The flag is raised before the save and the navigation, which run one after another
            // on this call.
            IsReportInProgress = true;

            // Fields are copied into the measurement before storing so the saved file holds the
            // edited values.
            PopulateCurrentMeasure();

            // Navigation below still happens when this save is skipped for a missing folder or
            // file.
            StoreMeasurementOnDevice();

            // The edit modal is replaced rather than stacked, so closing report generation does
            // not return here.
            appStates.PopModalState();
            appStates.PushModalState(ApplicationStates.ModalPage.ReportGeneration);
        }

        /// <summary>
        /// Closes the modal without writing any field back, so the measurement keeps whatever it
        /// held before the form opened.
        /// </summary>
        private void CancelClicked()
        {
            appStates.PopModalState();
            IsReportInProgress = false;
        }

        /// <summary>
        /// Prefills the form from the measurement and session. Fields whose source is null keep
        /// their previous value.
        /// </summary>
        private void UpdateReportData()
        {
            if (CurrentMeasure == null || CurrentMeasure.OpmMeasurement == null) return;
            // The test record is optional; name and timestamp are filled only when it is present.
            if (CurrentMeasure.TestRecord != null)
            {
                ReportName = CurrentMeasure.TestRecord.Name;
                TestRecordTimestamp = CurrentMeasure.TestRecord.DateTime;
            }

            // Model and serial need both the session and its device information.
            if (offJobResultService.Session !=  null && offJobResultService.Session.DeviceInformation != null)
            {
                UnitModelValue = offJobResultService.Session.DeviceInformation.Model;
                UnitSerialNumber = offJobResultService.Session.DeviceInformation.Serial;
            }

            // Each metadata level is optional and checked on its own, so a measurement with
            // metadata but no job information still fills the operators.
            if(CurrentMeasure.OpmMeasurement.TestMetadata != null){
                OperatorValue = CurrentMeasure.OpmMeasurement.TestMetadata.Operator;
                OperatorBValue = CurrentMeasure.OpmMeasurement.TestMetadata.OperatorB;

                if(CurrentMeasure.OpmMeasurement.TestMetadata.JobInformation != null){
                    CommentsValue = CurrentMeasure.OpmMeasurement.TestMetadata.JobInformation.Comment;
                    JobIdValue = CurrentMeasure.OpmMeasurement.TestMetadata.JobInformation.Id;
                    CustomerValue = CurrentMeasure.OpmMeasurement.TestMetadata.JobInformation.Customer;
                }

                // Names are compared with ==, which is ordinal and case-sensitive, and
                // FirstOrDefault takes the first match, so with two "Fiber ID" entries only the
                // first is shown.
                if(CurrentMeasure.OpmMeasurement.TestMetadata.CustomFields != null && CurrentMeasure.OpmMeasurement.TestMetadata.CustomFields.Any()){
                    var customFieldsFiberId = CurrentMeasure.OpmMeasurement.TestMetadata.CustomFields.FirstOrDefault(config => config.Name == FIBER_ID);
                    if(customFieldsFiberId != null)
                        FiberIdValue = customFieldsFiberId.Value;

                    var customFieldsLocationA = CurrentMeasure.OpmMeasurement.TestMetadata.CustomFields.FirstOrDefault(config => config.Name == LOCATION_A);
                    if(customFieldsLocationA != null)
                        LocationValue = customFieldsLocationA.Value;

                    var customFieldsLocationB = CurrentMeasure.OpmMeasurement.TestMetadata.CustomFields.FirstOrDefault(config => config.Name == LOCATION_B);
                    if(customFieldsLocationB != null)
                        LocationBValue = customFieldsLocationB.Value;
                }
            } 
        }

        /// <summary>
        /// Saving only overwrites an existing file named by the test record's Id inside the device
        /// folder. A missing folder or file means the save is skipped silently.
        /// </summary>
        private void StoreMeasurementOnDevice()
        {
            var path = offJobResultService.GetActualDevicePath();

            // Directory.Exists also returns false for a null or empty path, so a missing device
            // path skips the save too.
            if (!Directory.Exists(path)) return;

            // The file name is the record Id as it stands, with no extension added.
            var filePath = Path.Combine(path, CurrentMeasure.TestRecord.Id);
            if (!File.Exists(filePath)) return;

            // The whole measurement, including the metadata just written by
            // PopulateCurrentMeasure, goes to the already existing path.
            opmStorage.SaveOpmMeasurement(CurrentMeasure.OpmMeasurement, filePath, true);
        }

        /// <summary>
        /// Missing TestMetadata, JobInformation and CustomFields are created first so the
        /// assignments below cannot hit null.
        /// </summary>
        private void PopulateCurrentMeasure()
        {
            if(CurrentMeasure.OpmMeasurement.TestMetadata == null)
            {
                CurrentMeasure.OpmMeasurement.TestMetadata = new TestMetadata();
            }
            if(CurrentMeasure.OpmMeasurement.TestMetadata.JobInformation == null)
            {
                CurrentMeasure.OpmMeasurement.TestMetadata.JobInformation = new JobInformation();
            }
            if(CurrentMeasure.OpmMeasurement.TestMetadata.CustomFields == null){
                CurrentMeasure.OpmMeasurement.TestMetadata.CustomFields = new CustomIDCollection();
            }

            // Report names are cut to 100 characters. For example, a 130-character name keeps its
            // first 100. A null ReportName is kept as it is.
            if (ReportName?.Length > MAX_REPORT_NAME_LENGTH)
            {
                ReportName = ReportName.Substring(0, MAX_REPORT_NAME_LENGTH);
            }
            // The name goes onto MeasureCore rather than into the OPM metadata; report generation
            // reads it from there as its title. The cut above is also written back to ReportName,
            // so the form shows the shortened name.
            CurrentMeasure.ReportName = ReportName;
            // Values are copied as they stand, so a field cleared in the form clears the stored
            // value as well.
            CurrentMeasure.OpmMeasurement.TestMetadata.JobInformation.Id = JobIdValue;
            CurrentMeasure.OpmMeasurement.TestMetadata.Operator = OperatorValue;
            CurrentMeasure.OpmMeasurement.TestMetadata.OperatorB = OperatorBValue;

            CurrentMeasure.OpmMeasurement.TestMetadata.JobInformation.Customer = CustomerValue;

            // Each custom field is updated in place when present and appended otherwise, so
            // repeated saves do not create duplicates. Fiber ID uses Level 0, while both locations
            // use Level 1.
            var customFieldsFiberId = CurrentMeasure.OpmMeasurement.TestMetadata.CustomFields.FirstOrDefault(config => config.Name == FIBER_ID);
            // A new entry takes the form value even when that value is null.
            if (customFieldsFiberId == null)
            {
                customFieldsFiberId = new CustomID() {Name = FIBER_ID, Value = FiberIdValue, Level = 0};
                CurrentMeasure.OpmMeasurement.TestMetadata.CustomFields.Add(customFieldsFiberId);
            }
            else
            {
                customFieldsFiberId.Value = FiberIdValue;
            }

            var customFieldsLocationA = CurrentMeasure.OpmMeasurement.TestMetadata.CustomFields.FirstOrDefault(config => config.Name == LOCATION_A);
            if (customFieldsLocationA == null)
            {
                customFieldsLocationA = new CustomID(){Name = LOCATION_A, Value = LocationValue, Level = 1};
                CurrentMeasure.OpmMeasurement.TestMetadata.CustomFields.Add(customFieldsLocationA);
            }
            else
            {
                customFieldsLocationA.Value = LocationValue;
            }

            var customFieldsLocationB = CurrentMeasure.OpmMeasurement.TestMetadata.CustomFields.FirstOrDefault(config => config.Name == LOCATION_B);
            if (customFieldsLocationB == null)
            {
                customFieldsLocationB = new CustomID() { Name = LOCATION_B, Value = LocationBValue, Level = 1 };
                CurrentMeasure.OpmMeasurement.TestMetadata.CustomFields.Add(customFieldsLocationB);
            }
            else
            {
                customFieldsLocationB.Value = LocationBValue;
            }

            // The comment is written last; like the other job fields it overwrites the stored text
            // with whatever the form holds.
            CurrentMeasure.OpmMeasurement.TestMetadata.JobInformation.Comment = CommentsValue;
        }

        /// <summary>
        /// Public so the view can call it; it only sets the popup page on appStates, and nothing in
        /// this class calls it.
        /// </summary>
        public void ShowCharInvalidMessage()
        {
            appStates.CurrentPopupPage = ApplicationStates.PopupPage.InvalidCharacterWarningPopup;
        }
    }
}
