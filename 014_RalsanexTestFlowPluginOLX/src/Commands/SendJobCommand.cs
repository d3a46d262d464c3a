using System;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;

namespace Ralsanex.TestFlow.Plugin.OLX.Commands
{
    public class SendJobCommand : DelegateCommand
    {
        private readonly SyncConfirmationViewModel syncConfirmationViewModel;
        private bool executing;

        public SendJobCommand(SyncConfirmationViewModel syncConfirmationViewModel) : base()
        {
            this.syncConfirmationViewModel = syncConfirmationViewModel;

            ChangeCanExecute(true);
        }

        /// <summary>
        /// The flag stops overlapping syncs from repeated taps. It is not reset if StartSyncAsync
        /// throws, which leaves later taps ignored.
        /// </summary>
        public async override void Execute(object parameter)
        {
            if (executing)
            {
                return;
            }

            executing = true;

            await syncConfirmationViewModel.StartSyncAsync();

            executing = false;
        }
    }
}
