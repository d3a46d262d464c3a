/*
 * Keeps a phone number set by Initialize, which also enables the command. On execution it passes
 * the number to the external communication service's dialer, and the command parameter is ignored.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Helper;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Dials the phone number set by Initialize.
    /// </summary>
    public class PhoneCallCommand : DelegateCommand
    {
        private readonly IExternalCommunicationService technicalSupportHelper;
        private string phoneNumber;

        public PhoneCallCommand(IExternalCommunicationService technicalSupportHelper)
        {
            this.technicalSupportHelper = technicalSupportHelper;
        }

        public void Initialize(string tfmPhoneNumber)
        {
            phoneNumber = tfmPhoneNumber;
            // Each call replaces the number, so one instance can be reused for another number.
            ChangeCanExecute(true);
        }

        public override void Execute(object parameter)
        {
            technicalSupportHelper.ShowDialer(phoneNumber);
        }
    }
}
