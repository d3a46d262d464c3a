namespace Ralsanex.TestFlowMobile.SDK
{
    /// <summary>
    /// List of common constants that could be used by 3rd Party extensions to Test Flow
    /// </summary>
    public static class SDKConstants
    {
        /// <summary>
        /// Called by platform (TestFlow) on Sleep event
        /// </summary>
        public const string LifeCycleEventSleep = "Sleep";

        /// <summary>
        /// Called by platform (TestFlow) on Resume event
        /// </summary>
        public const string LifeCycleEventResume = "Resume";

        /// <summary>
        /// Called by the extension on location state
        /// </summary>
        public const string LocationON = "LocationON";

        /// <summary>
        /// Called by the extension on location state
        /// </summary>
        public const string LocationOFF = "LocationOFF";

        /// <summary>
        /// Called by the extension on jobOn transition successful completion.
        /// </summary>
        public const string OnJobExtensionON = "OnJobExtensionON";

        /// <summary>
        /// Called by the extension on jobOn transition unsuccessful completion.
        /// </summary>
        public const string OnJobExtensionOFF = "OnJobExtensionOFF";

        /// <summary>
        /// Called by the extension on jobOff transition successful completion.
        /// </summary>
        public const string OffJobExtensionON = "OffJobExtensionON";

        /// <summary>
        /// Called by the extension on jobOff transition unsuccessful completion.
        /// </summary>
        public const string OffJobExtensionOFF = "OffJobExtensionOFF";
    }
}
