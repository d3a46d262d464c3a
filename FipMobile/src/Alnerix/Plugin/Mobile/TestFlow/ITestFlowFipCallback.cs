namespace Alnerix.Plugin.Mobile.TestFlow
{
    /// <summary>
    /// Toast function is for the global toasts that FIP creates, such as 'user preferences saved'.
    /// </summary>
    public partial interface ITestFlowFipCallback
    {
        /// <summary>
        /// Toasts the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        void Toast(string message);

        /// <summary>
        /// Waits to get focus from the client.
        /// </summary>
        /// <returns>True if FIP is still active. False if the client shutdown FIP.</returns>
        bool WaitToGetFocus();

        /// <summary>
        /// Validates the capture.
        /// </summary>
        /// <returns>True if the client went to the next test. False if not.</returns>
        bool ValidateCapture();
    }
}
