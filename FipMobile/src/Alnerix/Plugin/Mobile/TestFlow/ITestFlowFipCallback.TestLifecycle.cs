/*
 * Lifecycle members of the partial callback through which plugin commands and views reach the test
 * flow, such as IsInTransaction.
 */
using Ralsanex.Fip.ViewModels.Models;

namespace Alnerix.Plugin.Mobile.TestFlow
{
    public partial interface ITestFlowFipCallback
    {
        ConnectionInfo ConnectionInfo { get; }

        void DisplayTestControls();
        void CloseTest();
        void SendUserMessage(string msg);
        void AbandonTest();
        void OverwriteErrorMessage(string msg);
        bool IsInTransaction();
    }
}
