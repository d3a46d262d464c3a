using Ralsanex.Fip.ViewModels.Models;

namespace Alnerix.Plugin.Mobile.TestFlow
{
    /// <summary>
    /// The calls of ITestFlowFipCallback beyond toasts, focus and capture checks.
    /// </summary>
    public partial class FipTestFlowTestView
    {
        /// <inheritdoc />
        public ConnectionInfo ConnectionInfo
        {
            get { return _fipExtensionApplication.Container.Get<ConnectionInfo>(); }
        }

        /// <inheritdoc />
        public void DisplayTestControls()
        {
            ActionOnTestFlowHandle(h => h.RefreshMainView());
        }

        /// <summary>
        /// Ends the test with its result: kept when its file was saved, dropped otherwise.
        /// </summary>
        public void CloseTest()
        {
            TestCompleted();
        }

        /// <inheritdoc />
        public void SendUserMessage(string msg)
        {
            Toast(msg);
        }

        /// <summary>
        /// Leaves the test without a result.
        /// </summary>
        public void AbandonTest()
        {
            CancelTest();
        }

        /// <inheritdoc />
        public void OverwriteErrorMessage(string msg)
        {
            Toast(msg);
        }
    }
}
