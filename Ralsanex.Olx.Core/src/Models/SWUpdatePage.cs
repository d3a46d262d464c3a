/*
 * Software update screens numbered from 0, including pages for no Wi-Fi and an unreachable server.
 */
namespace Ralsanex.Olx.Core.Models
{
    public enum SWUpdatePage
    {
        CheckUpdate = 0,
        UnitUpToDate = 1,
        NewVersionAvailable = 2,
        DownloadAndInstall = 3,
        NoWifi = 4,
        UnableToReachSrv = 5
    }
}
