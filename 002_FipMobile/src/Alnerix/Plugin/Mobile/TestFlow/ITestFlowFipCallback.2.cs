using Ralsanex.Fip.ViewModels.Models;

namespace Alnerix.Plugin.Mobile.TestFlow
{
    /// <summary>
    /// Calls from the probe side back into the host test flow: messages, focus, test lifecycle and
    /// capture checks.
    /// </summary>
    interface ITestFlowFipCallback
    {
        void Toast(string msg);

        ConnectionInfo ConnectionInfo { get; }

        void DisplayTestControls();
        void CloseTest();
        /// <summary>
        /// Returns false when the wait is cancelled.
        /// </summary>
        bool WaitToGetFocus();
        void SendUserMessage(string msg);
        void AbandonTest();
        void OverwriteErrorMessage(string msg);
        bool ValidateCapture();
        bool IsInTransaction();
    }
}
