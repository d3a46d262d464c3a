/*
 * Runs the sync confirmation view model's sync as a command, and drops any request that arrives
 * while an earlier sync is still being awaited.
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

        public SendJobCommand(SyncConfirmationViewModel syncConfirmationViewModel) : base()
        {
            this.syncConfirmationViewModel = syncConfirmationViewModel;

            ChangeCanExecute(true);
        }

        /// <summary>
        /// The flag stops overlapping syncs from repeated taps. It is reset when StartSyncAsync
        /// completes, whether or not it throws.
        /// </summary>
        public async override void Execute(object parameter)
        {
            // A tap during a running sync is discarded rather than queued, so it never starts a
            // second sync later.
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
                // Because Execute is async void, an uncaught exception here would escape to the
                // caller's context; instead it is only written to debug output.
                System.Diagnostics.Debug.WriteLine(ex);
            }
            finally
            {
                executing = false;
            }
        }
    }
}
