using System.Threading.Tasks;

namespace Ralsanex.Opm.Core
{
    /// <summary>
    /// asynchronous initialisaion (simplified copy of PCL version)
    /// </summary>
    public interface IAsyncInitialization
    {
        /// <summary>
        /// task that completes when initialisation has completed
        /// </summary>
        Task Initialization { get; }
    }
}
