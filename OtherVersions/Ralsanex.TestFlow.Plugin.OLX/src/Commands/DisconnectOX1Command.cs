/*
 * A command that asks the device service to disconnect, doing nothing when the command is disabled
 * or no service was supplied; it starts enabled.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.OLX.Services;

namespace Ralsanex.TestFlow.Plugin.OLX.Commands
{
    public class DisconnectOX1Command : DelegateCommand
    {
        private readonly IDeviceService deviceService;

        public DisconnectOX1Command(IDeviceService deviceService)
        {
            this.deviceService = deviceService;
            ChangeCanExecute(true);
        }

        public override void Execute(object parameter)
        {
            if (!CanExecute(parameter))
            {
                return;
            }

            if (deviceService == null)
            {
                return;
            }

            // The returned task is not awaited, so Execute returns as soon as the disconnect has
            // started.
            deviceService.DisconnectAsync();
        }
    }
}
