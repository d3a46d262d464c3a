namespace Ralsanex.TestFlowMobile.SDK
{
    /// <summary>
    /// Permissions an extension may require to run.
    /// </summary>
    public enum ExtensionPermission
    {
        /// <summary>
        /// External storage permission.
        /// </summary>
        ExternalStorage,

        /// <summary>
        /// Geo location permission.
        /// </summary>
        GeoLocation,

        /// <summary>
        /// Permission to change network state.
        /// </summary>
        ChangeNetwork,

        /// <summary>
        /// Permission to do basic notifications.
        /// </summary>
        Notification,

        /// <summary>
        /// Permission to use Bluetooth.
        /// </summary>
        Bluetooth,

        /// <summary>
        /// Permission to use camera.
        /// </summary>
        Camera,

        /// <summary>
        /// Coarse location permission.
        /// </summary>
        CoarseLocation,

        /// <summary>
        /// Extra location commands permission.
        /// </summary>
        ExtraLocation
    }
}
