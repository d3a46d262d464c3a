/*
 * Holds two compatibility flags and the injected manual-entry command for the view shown when
 * there is no measurement. SetOnJobView derives the flags from the current test's result files.
 * SetOffJobView assigns fixed values. One of the two is called to set the flags the view reads.
 */
using System.IO;
using System.Linq;
using System.Windows.Input;
using Easy.MessageHub;
using Ralsanex.TestFlow.Plugin.Opm.Commands;
using Ralsanex.TestFlow.Plugin.Opm.Events;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;

namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels
{
    internal sealed class NoMeasurementViewModel : BaseViewModel
    {
        #region Variable

        private readonly ITestFlowResultService testFlowResultService;

        #endregion

        #region Properties

        public ICommand ManualResultCommand { get; }
        public bool IsResultCompatible
        {
            get => Get<bool>();
            set => Set(value);
        }

        public bool IsOnJobCompatible
        {
            get => Get<bool>();
            set => Set(value);
        }

        #endregion

        #region Constructors
        public NoMeasurementViewModel(ITestFlowResultService testFlowResultService, ManualEntryCommand manualEntryCommand, IMessageHub messageHub) : base(messageHub)
        {
            this.testFlowResultService = testFlowResultService;
            ManualResultCommand = manualEntryCommand;
        }

        #endregion

        #region Public Methods
        public void SetOnJobView()
        {

            // Only the last result file matters. Its extension must equal ".json" exactly under an
            // ordinal, case-sensitive comparison, so ".JSON" makes both flags false.
            if (testFlowResultService.CurrentTest.TestInfo.TestProperties.Results.Files.Any())
            {
                if (string.Equals(Path.GetExtension(testFlowResultService.CurrentTest.TestInfo.TestProperties.Results.Files.Last().FilePath), ".json"))
                {
                    IsResultCompatible = true;
                    IsOnJobCompatible = true;
                }
                else
                {
                    IsResultCompatible = false;
                    IsOnJobCompatible = false;
                }
            }
            else
            {
                // With no result files, both flags end up true.
                IsResultCompatible = false;
                IsResultCompatible = true;
                IsOnJobCompatible = true;
            }
        }

        /// <summary>
        /// Off-job the result counts as compatible, and the on-job flag is cleared.
        /// </summary>
        public void SetOffJobView()
        {
            IsResultCompatible = true;
            IsOnJobCompatible = false;
        }
        #endregion

    }
}
