/*
 * Start and Stop control the service; two read-only longs report the user's free and total space.
 */
namespace Ralsanex.Olx.Core.Services
{
    public interface IGCService
    {
        void Start();

        void Stop();

        long UserAvailableFreeSpace
        {
            get;
        }

        long UserTotalSpace
        {
            get;
        }
    }
}
