/*
 * Looks up the latest firmware version and downloads the file under a cancellation token. It
 * exposes product data, the cancel flag, the error message and the file path.
 */
using Ralsanex.Opm.Core.Model;
using System.Threading;

namespace Ralsanex.TestFlow.Plugin.Opm.Services.Contracts
{
    interface IFirmwareDownloadService
    {
        void GetLatestFirmwareVersion(FirmwareInformationModel firmwareInformation);
        void DownloadFirmwareFile(CancellationToken cancellationToken);
        ProductsInformationModel ProductInformation { get; set; }
        bool IsFirmwareUpdateCancelled { get; set; }
        string ErrorMessage { get; set; }
        string FileNameWithPath { get; set; }
    }
}
