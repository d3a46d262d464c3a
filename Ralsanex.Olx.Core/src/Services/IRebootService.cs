/*
 * A single synchronous Reboot call that returns no result to check.
 */
namespace Ralsanex.Olx.Core.Services
{
    public interface IRebootService
    {
        void Reboot();
    }
}
