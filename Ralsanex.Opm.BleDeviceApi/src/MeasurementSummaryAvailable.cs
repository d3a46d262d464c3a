namespace Ralsanex.Opm.BleDeviceApi
{
    /// <summary>
    /// The result ID is send at this point.
    /// The ID's of the contained measurements will be sent on next step.
    /// </summary>
    internal class MeasurementSummaryAvailable
    {
    }
}
