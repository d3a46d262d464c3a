namespace Ralsanex.Opm.Core
{
    /// <summary>
    /// OPM measurement type
    ///
    /// Info: (aka 'test mode' or 'mode')
    /// </summary>
    public enum MeasurementType
    {
        /// <summary>
        /// power mode
        /// </summary>
        Power,

        /// <summary>
        /// loss mode
        /// </summary>
        Loss,

        /// <summary>
        /// relative power mode is superset of both loss and power and
        /// is used as an indication that it is possible to switch 
        /// between the two
        /// </summary>
        Relative,

        /// <summary>
        /// optical return loss mode
        /// </summary>
        OpticalReturnLoss
    }
}
