/*
 * Declares simulator session control: checking reachability, listing inactive sessions as
 * DeviceIdentity values, and activating or deactivating a session by name.
 */
#define DEBUG

#pragma warning disable 1591

using System.Collections.Generic;
using System.Threading.Tasks;
using Ralsanex.Olx.Core;

namespace Ralsanex.Olx.DeviceApi
{
    public interface ISimSessionsClient
    {
        Task<bool> PingAsync();

        Task<List<DeviceIdentity>> GetInactiveSessionsAsync();

        Task<bool> ActivateSessionAsync(string name);

        Task DeactivateSessionAsync(string name);
    }
}
