/*
 * Module initialization progress; the values are powers of two starting at 1.
 */
namespace Ralsanex.Olx.Core.Models
{
    public enum ModuleState
    {
        NotInitialized = 1,
        Initializing = 2,
        Initialized = 4
    }
}
