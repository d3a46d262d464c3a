/*
 * Empty message class with no data; only its type carries meaning.
 */
namespace Ralsanex.Opm.BleDeviceApi
{
    public class StartSummaryDownload
    {
        public StartSummaryDownload()
        {
        }
    }
}
