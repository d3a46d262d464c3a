/*
 * Hands out IPowerManagerStateService instances, which callers must dispose, and resets the idle
 * timer.
 */
namespace Ralsanex.Olx.Core.Services
{
    public interface IPowerManagerService
    {
        IPowerManagerStateService CreateStateService();

        void ResetIdleTimer();
    }
}
