/*
 * A command that asks the injected device service to disconnect. It does nothing when CanExecute
 * is false or no service was supplied. The returned task is not awaited, so Execute returns before
 * the disconnection finishes.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.OLX.Services;

namespace Ralsanex.TestFlow.Plugin.OLX.Commands
{
    public class DisconnectOX1Command : DelegateCommand
    {
        private readonly IDeviceService deviceService;

        public DisconnectOX1Command(IDeviceService deviceService) : base()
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
