/*
 * Exposes one shared object for callers to lock on around saves.
 */
namespace Ralsanex.Olx.Core.Services
{
    public interface ISaveLockServices
    {
        object GetSaveLock { get; }
    }
}
