/*
 * Supplies the next automatic file name, with ways to advance it, reset it and report whether it
 * has looped.
 */
using Ralsanex.Kernos;

namespace Ralsanex.Olx.Core.Services
{
    public interface IAutonamingService
    {

        string NextFileName { get; }
        
        void IncrementNextFileName();

        bool HasLooped { get; }

        void ResetFileName();

    }
}
