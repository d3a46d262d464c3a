/*
 * Email command that asks the external communication service to write to the address supplied
 * through Initialize.
 */
using Ralsanex.TestFlowNG.ViewModels.Helper;
using Ralsanex.Mvvm;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class WriteEmailCommand : DelegateCommand
    {
        private string emailAddress;

        private readonly IExternalCommunicationService technicalSupportHelper;
        /// <summary>
        /// Set for the duration of WriteEmail, so a re-entrant Execute returns without a second
        /// WriteEmail call.
        /// </summary>
        private bool executing = false;

        public WriteEmailCommand(IExternalCommunicationService technicalSupportHelper)
        {
            this.technicalSupportHelper = technicalSupportHelper;
            ChangeCanExecute(true);
        }
        /// <summary>
        /// Must run before Execute; until then emailAddress is null.
        /// </summary>
        public void Initialize(string tfmemailAddress)
        {
            emailAddress = tfmemailAddress;
            ChangeCanExecute(true);
        }

        public override void Execute(object parameter)
        {
            if (executing)
            {
                return;
            }

            executing = true;

            technicalSupportHelper.WriteEmail(emailAddress);

            executing = false;
        }
    }
}
