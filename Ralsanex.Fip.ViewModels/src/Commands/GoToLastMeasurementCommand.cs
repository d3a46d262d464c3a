using Ralsanex.Fip.ViewModels.Models;
using Ralsanex.Fip.ViewModels.Services;

namespace Ralsanex.Fip.ViewModels.Commands
{
    /// <summary>
    /// Shows the measure of the current test in place of the live video.
    /// </summary>
    public class GoToLastMeasurementCommand : ValidStateCommand
    {
        private readonly TestsBinder _testsBinder;
        private readonly IConnectionService _connectionService;

        public GoToLastMeasurementCommand(TestsBinder testsBinder, IConnectionService connectionService)
        {
            _testsBinder = testsBinder;
            _connectionService = connectionService;
        }

        public override void Execute(object parameter)
        {
            Execute();
        }

        protected virtual void Execute()
        {
            _testsBinder.ShowLastMeasurement();
        }
    }

    /// <summary>
    /// Goes back from the measure on display to the live video.
    /// </summary>
    public class GoToLiveVideoCommand : ValidStateCommand
    {
        private readonly TestsBinder _testsBinder;

        public GoToLiveVideoCommand(TestsBinder testsBinder)
        {
            _testsBinder = testsBinder;
        }

        public override void Execute(object parameter)
        {
            _testsBinder.ShowLiveVideo();
        }
    }
}
