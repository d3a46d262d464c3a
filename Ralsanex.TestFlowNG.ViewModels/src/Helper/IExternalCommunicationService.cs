/*
 * Contract for reaching outside the app: the phone dialer, a web page and email.
 */
using Android.Content;

namespace Ralsanex.TestFlowNG.ViewModels.Helper
{
    public interface IExternalCommunicationService
    {
        void ShowDialer(string phoneNumber);

        void OpenPage(string pageURL);

        void WriteEmail(string emailAddress);
    }
}
