/*
 * Disconnects the device through IDeviceService; it is enabled at construction and calls
 * DisconnectAsync without awaiting, so completion and errors are not observed here.
 */
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Ralsanex.Mvvm;

namespace Ralsanex.TestFlow.Plugin.Opm.Commands
{
    class DisconnectPx1Command : DelegateCommand
    {
        private readonly IDeviceService deviceService;

        public DisconnectPx1Command(IDeviceService deviceService)
        {
            this.deviceService = deviceService;
            ChangeCanExecute(true);
        }

        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter) || deviceService == null)
            {
                return;
            }

            deviceService.DisconnectAsync();
        }
    }
}
