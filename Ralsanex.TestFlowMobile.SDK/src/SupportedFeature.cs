namespace Ralsanex.TestFlowMobile.SDK
{
    /// <summary>
    /// A list of optional features that an extension supports.
    /// </summary>
    public enum SupportedFeature
    {
        /// <summary>
        /// Supports showing a test view in TestFlow.
        /// </summary>
        TestView,

        /// <summary>
        /// Supports showing a tool view in TestFlow.
        /// </summary>
        ToolView,

        /// <summary>
        /// Provides an FMS authentication token to TestFlow if a user is known. This
        /// can be requested by other extensions.
        /// </summary>
        FmsAuthentication
    }
}
