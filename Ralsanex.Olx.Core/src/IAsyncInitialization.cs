/*
 * Lets callers await an object's startup through the Initialization task it exposes.
 */
using System.Threading.Tasks;

namespace Ralsanex.Olx.Core
{
    public interface IAsyncInitialization
    {
        Task Initialization { get; }
    }
}
