namespace Ralsanex.TestFlowMobile.SDK
{
    using System;

    /// <summary>
    /// An interface implemented by extensions in order to use test view.
    /// </summary>
    public interface ITestFlowView : IDisposable
    {
        /// <summary>
        /// Gets the main view.
        /// </summary>
        object MainView { get; }

        /// <summary>
        /// This method is used by TestFlow to notify an extension that its view is showing.
        /// </summary>
        void NotifyViewShowing();

        /// <summary>
        /// This method is used by TestFlow to notify an extension that its view is hiding.
        /// </summary>
        void NotifyViewHiding();

        /// <summary>
        /// Notifies the extension about a life-cycle events (Sleep, Resume).
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        void NotifyLifeCycleEvent(string eventName);
    }
}
