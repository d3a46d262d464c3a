/*
 * Starts synchronisation through the confirmation view model, using a flag to ignore calls made
 * while a previous sync is still being awaited.
 */
using System;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;

namespace Ralsanex.TestFlow.Plugin.OLX.Commands
{
    public class SendJobCommand : DelegateCommand
    {
        private readonly SyncConfirmationViewModel syncConfirmationViewModel;

        private bool executing;

        public SendJobCommand(SyncConfirmationViewModel syncConfirmationViewModel)
        {
            this.syncConfirmationViewModel = syncConfirmationViewModel;
            ChangeCanExecute(true);
        }

        /// <summary>
        /// CanExecute is not consulted. Exceptions from the sync are written to debug output and
        /// not rethrown, and the flag is cleared in finally so a failed sync does not block later
        /// ones.
        /// </summary>
        public override async void Execute(object parameter)
        {
            if (executing)
            {
                return;
            }

            executing = true;

            try
            {
                await syncConfirmationViewModel.StartSyncAsync();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
            }
            finally
            {
                executing = false;
            }
        }
    }
}
