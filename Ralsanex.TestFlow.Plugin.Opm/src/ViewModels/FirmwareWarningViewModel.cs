/*
 * Backs the firmware warning popup: it exposes the localized title, long and short messages and
 * cancel label, and forwards its cancel command to the firmware service.
 */
using System.Windows.Input;
using Easy.MessageHub;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels
{
    public sealed class FirmwareWarningViewModel : Base.BaseViewModel
    {
        private readonly IFirmwareService firmwareService;

        public ICommand CancelFirmwareUpdateCommand { get; }

        public string FirmwareWarningTitle => Resources.Resources.FirmwareWarningTitle;
        public string FirmwareMessageLong => Resources.Resources.FirmwareMessageLong;
        public string FirmwareMessageShort => Resources.Resources.FirmwareMessageShort;
        public string CancelUpdate => Resources.Resources.Cancel;

        public FirmwareWarningViewModel(IMessageHub messageHub, IFirmwareService firmwareService)
            : base(messageHub)
        {
            this.firmwareService = firmwareService;
            CancelFirmwareUpdateCommand = new Command(CancelFirmwareUpdate);
        }

        /// <summary>
        /// The command parameter is ignored; cancelling is left entirely to IFirmwareService.
        /// </summary>
        private void CancelFirmwareUpdate(object obj)
        {
            firmwareService.CancelFirmwareUpdate();
        }
    }
}
