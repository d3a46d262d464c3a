using Ralsanex.Olx.Core.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ralsanex.Olx.Core.Services
{
    /// <summary>
    /// Sends the items to DORLEREX, reporting progress and stopping when cancellationToken is
    /// cancelled.
    /// </summary>
    public interface IShareWithDORLEREXService
    {
        Task ShareWithDORLEREX(IList<IShareable> itemsToShare, System.IProgress<ShareableProgress> progress, CancellationToken cancellationToken);
    }
}
