/*
 * Empty message class with no data; only its type carries meaning.
 */
namespace Ralsanex.Opm.BleDeviceApi
{
    public sealed class ResultSummaryAvailable
    {
        public ResultSummaryAvailable()
        {
        }
    }
}
