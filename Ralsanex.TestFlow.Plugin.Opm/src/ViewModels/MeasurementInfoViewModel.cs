/*
 * Copies header details of the current measurement from the off-job result service into bindable
 * properties for a modal info page. The constructor fills them once and subscribes to
 * session-opened messages so they refresh when a device session opens. The Done command pops the
 * modal state to close the page. Labels come from the resource strings.
 */
using System;
using System.Windows.Input;
using Easy.MessageHub;
using Ralsanex.Kernos;
using Ralsanex.Mvvm;
using Ralsanex.Opm.BleDeviceApi;
using Ralsanex.Opm.Core;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels
{
    /// <summary>
    /// Shows the header data of the current measurement: record name, meter model, serial number
    /// and dates.
    /// </summary>
    public class MeasurementInfoViewModel : Base.BaseViewModel
    {
        /// <summary>
        /// Overwritten on every read of MeasurementInformation, so it only holds the last computed
        /// header text.
        /// </summary>
        private string measurmentInformationTitle = string.Empty;

        private readonly IOffJobResultService resultService;
        private readonly IMessageHub messageHub;
        private readonly ApplicationStates appStates;

        public ICommand OnDoneClicked { get; set; }

        /// <summary>
        /// Stored through the base Get/Set; the private setter means only UpdateMeasurementInfo
        /// writes it.
        /// </summary>
        public DateTime MeasurementDate
        {
            get => Get<DateTime>();
            private set => Set(value);
        }

        public string Model
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string SerialNumber
        {
            get => Get<string>();
            private set => Set(value);
        }

        public DateTime CalibrationDate
        {
            get => Get<DateTime>();
            private set => Set(value);
        }

        /// <summary>
        /// Label texts are read from the resources on each get rather than cached.
        /// </summary>
        public string MeasurementDateTitle => Resources.Resources.MeasurementDate;
        public string UnitModelNameTitle => Resources.Resources.UnitModelName;
        public string UnitSerialNumberTitle => Resources.Resources.UnitSerialNumber;
        public string CalibrationDateTitle => Resources.Resources.CalibrationDate;

        public string MeasurementInformation
        {
            get
            {
                // Re-read on each get so a culture change is reflected; on iOS the header is upper
                // case.
                measurmentInformationTitle = Resources.Resources.MeasurementInformation;
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // ToUpper uses the current culture's casing rules.
                    measurmentInformationTitle = measurmentInformationTitle.ToUpper();
                }
                return measurmentInformationTitle;
            }
        }

        public string PageTitle
        {
            get => Get<string>();
            private set => Set(value);
        }

        public string DoneText => Resources.Resources.Close;

        public MeasurementInfoViewModel(ApplicationStates appStates, IOffJobResultService resultService, IMessageHub messageHub)
            : base(messageHub)
        {
            this.appStates = appStates;
            this.resultService = resultService;
            this.messageHub = messageHub;

            OnDoneClicked = new Command(DoneClicked);
            // Filled once now and again on every session-opened message, so the page shows data
            // that already exists.
            UpdateMeasurementInfo();
            // Registered through the base class with the same message hub passed to base, so
            // published OpmDeviceSessionOpened messages reach OnDeviceSessionOpened.
            Subscribe<OpmDeviceSessionOpened>(OnDeviceSessionOpened);
        }

        private void DoneClicked()
        {
            // Closing is done by popping the modal state in the shared app states, not by
            // navigating directly.
            appStates.PopModalState();
        }

        private void OnDeviceSessionOpened(OpmDeviceSessionOpened obj)
        {
            UpdateMeasurementInfo();
        }

        private void UpdateMeasurementInfo()
        {
            try
            {
                // Any missing piece leaves the fields as they were instead of throwing.
                if (resultService.Session == null || resultService.CurrentResult == null || resultService.CurrentResult.OpmMeasurement == null)
                {
                    return;
                }

                // TestRecord and Unit are not checked, so if either is null the exception lands in
                // the empty catch; any fields assigned before that point keep their new values.
                PageTitle = resultService.CurrentResult.TestRecord.Name;
                Model = resultService.CurrentResult.OpmMeasurement.Unit.ModelName;
                SerialNumber = resultService.CurrentResult.OpmMeasurement.Unit.SerialNumber;
                MeasurementDate = resultService.CurrentResult.TestRecord.DateTime;
                // The dates are taken as they are, with no conversion to local time or formatting.
                CalibrationDate = resultService.CurrentResult.OpmMeasurement.Unit.LastCalibrationDate;
            }
            catch (Exception)
            {
            }
        }
    }
}
