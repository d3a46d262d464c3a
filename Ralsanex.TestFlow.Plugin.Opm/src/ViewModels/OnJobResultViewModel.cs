/*
 * Tracks whether an OPM result exists for the current test-flow test and keeps that test's context
 * menu in step. UpdateValues looks at the test's result files. If the last one is JSON, it marks a
 * result available and reads it. Otherwise it offers manual entry and switches
 * NoMeasurementViewModel to its on-job view. When an OnCurrentMeasureUpdated message arrives, the
 * handler reads the result service's current result, fills the wavelength flag and label, and
 * offers the PDF report. GoBack pops one application state.
 */
namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels
{
    using Easy.MessageHub;
    using Ralsanex.Opm.Core;
    using Ralsanex.Opm.BleDeviceApi;
    using Ralsanex.TestFlow.Plugin.Opm.Commands;
    using Ralsanex.TestFlow.Plugin.Opm.Events;
    using Ralsanex.TestFlow.Plugin.Opm.Navigation;
    using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
    using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;
    using Ralsanex.TestFlowMobile.SDK;
    using System.IO;
    using System.Linq;
    using Xamarin.Forms;

    public class OnJobResultViewModel : BaseViewModel
    {
        private readonly ApplicationStates appStates;
        private readonly IOffJobResultService resultService;
        private readonly ITestFlowResultService testFlowResultService;

        public string PageTitle => Resources.Resources.OPMMeasurement;

        /// <summary>
        /// These bindable values are read and written through the base Get and Set helpers, and
        /// only this class can set them.
        /// </summary>
        public string TestName
        {
            get => Get<string>();
            private set => Set(value);
        }
        public string TypeNWavelength
        {
            get => Get<string>();
            private set => Set(value);
        }
        public bool IsMultiWavelength
        {
            get => Get<bool>();
            private set => Set(value);
        }
        public bool IsResultAvailable
        {
            get => Get<bool>();
            private set => Set(value);
        }
        public OnJobResultViewModel(
            ApplicationStates appStates,
            IOffJobResultService resultService,
            ITestFlowResultService testFlowResultService,
            IMessageHub messageHub)
            : base(messageHub)
        {
            this.appStates = appStates;
            this.resultService = resultService;
            this.testFlowResultService = testFlowResultService;
            // The subscription is made in the constructor, so every measure update published after
            // construction reaches OnCurrentMeasureUpdated.
            Subscribe<OnCurrentMeasureUpdated>(OnCurrentMeasureUpdated);
        }

        public void UpdateValues()
        {
            var handle = testFlowResultService.CurrentTest.TestFlowTestHandle;
            // Only the last listed result file decides the branch; earlier files are ignored.
            if (testFlowResultService.CurrentTest != null && testFlowResultService.CurrentTest.TestInfo.TestProperties.Results.Files.Any())
            {
                // string.Equals here is an ordinal, case-sensitive comparison, so a ".JSON"
                // extension falls to the manual-entry branch.
                if (string.Equals(Path.GetExtension(testFlowResultService.CurrentTest.TestInfo.TestProperties.Results.Files.Last().FilePath), ".json"))
                {
                    IsResultAvailable = true;
                    testFlowResultService.ReadFromFile();
                }
                else
                {
                    // A non-JSON last file gives no readable result, so manual entry is offered
                    // under the NewManualEntry text.
                    handle.AddContextMenuCommand(Resources.Resources.NewManualEntry, Factory.IocInstance.Get<ManualEntryCommand>());
                    IsResultAvailable = false;
                }

            }
            else
            {
                IsResultAvailable = false;
                // With no result files, the report and manual-entry commands are removed and
                // manual entry is added back under the MANUAL_ENTRY_BUTTON text.
                handle.RemoveContextMenuCommand(Factory.IocInstance.Get<PDFReportPX1Command>());
                handle.RemoveContextMenuCommand(Factory.IocInstance.Get<ManualEntryCommand>());
                handle.AddContextMenuCommand(Resources.Resources.MANUAL_ENTRY_BUTTON, Factory.IocInstance.Get<ManualEntryCommand>());
            }
            // Only the JSON branch skips this, since it is the only branch that sets
            // IsResultAvailable to true.
            if (!IsResultAvailable)
            {
                Factory.IocInstance.Get<NoMeasurementViewModel>().SetOnJobView();
            }
            // TestName is refreshed whether or not a result was found.
            var currentTest = testFlowResultService.CurrentTest;
            if (currentTest != null)
            {
                TestName = currentTest.TestInfo.TestProperties.DisplayName;
            }
        }

        private void OnCurrentMeasureUpdated(OnCurrentMeasureUpdated obj)
        {
            if (resultService.CurrentResult is not null
                && resultService.CurrentResult.OpmMeasurement is not null)
            {
                // One measurement gives false, and two or more give true.
                IsMultiWavelength = resultService.CurrentResult.OpmMeasurement.Measurements.Length > 1;
                IsResultAvailable = true;
                var handle = testFlowResultService.CurrentTest.TestFlowTestHandle;
                // Manual entry is removed and then added again after the PDF report command, under
                // the NewManualEntry text.
                handle.RemoveContextMenuCommand(Factory.IocInstance.Get<ManualEntryCommand>());
                handle.AddContextMenuCommand(Resources.Resources.PdfReport, Factory.IocInstance.Get<PDFReportPX1Command>());
                handle.AddContextMenuCommand(Resources.Resources.NewManualEntry, Factory.IocInstance.Get<ManualEntryCommand>());
                // Single-wavelength results show the first measurement's formatted wavelength
                // (its Length text, for example "1310 nm"). Index 0 throws if Measurements is empty.
                var wavelengthText = IsMultiWavelength ? string.Empty : $"{resultService.CurrentResult.OpmMeasurement.Measurements[0].Wavelength.Formatted.Length}";
                // Only the first measurement's type is checked. An empty array gives null, which
                // is not Loss, so the label reads Power.
                var lossOrPower = resultService.CurrentResult.OpmMeasurement.Measurements.FirstOrDefault()?.Type is MeasurementType.Loss ? $"{Resources.Resources.Loss}" : $"{Resources.Resources.Power}";
                // A multi-wavelength loss result gives the Loss text plus a trailing space,
                // because wavelengthText is empty.
                TypeNWavelength = $"{lossOrPower} {wavelengthText}";
            }
        }

        internal void GoBack()
        {
            appStates.PopApplicationState();
        }
    }
}
