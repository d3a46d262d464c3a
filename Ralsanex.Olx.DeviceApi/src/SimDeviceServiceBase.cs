/*
 * Shared base for the simulated services: it holds the owning device and the REST client, and
 * keeps the characteristics each subclass adds in Init. It supplies the IService members common to
 * all of them, while each subclass adds Id and Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions.Contracts;

namespace Ralsanex.Olx.DeviceApi
{
    internal abstract class SimDeviceServiceBase
    {
        #region protected members

        protected SimBleDevice _bleDevice;
        protected SimRestDeviceClient _restClient;
        /// <summary>
        /// Runs from the base constructor before any subclass constructor body, so implementations
        /// may use only fields already set by then.
        /// </summary>
        protected abstract void Init();

        protected List<SimCharacteristic> _chars = new List<SimCharacteristic>();
        #endregion

        #region public ctor

        protected SimDeviceServiceBase(SimBleDevice bleDevice, SimRestDeviceClient restClient)
        {
            _bleDevice = bleDevice;
            _restClient = restClient;
            Init();
        }

        #endregion

        #region IService

        /// <summary>
        /// Every simulated service reports itself as secondary.
        /// </summary>
        public bool IsPrimary => false;

        public IDevice Device => _bleDevice;

        public void Dispose()
        {

        }

        public virtual Task<ICharacteristic> GetCharacteristicAsync(Guid id)
        {
            // Throws InvalidOperationException when no characteristic has the given id.
            return Task.FromResult((ICharacteristic)_chars.First(x => x.Id == id));
        }

        public virtual Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync()
        {
            // Returns a new list on each call, so callers cannot change _chars through it.
            return Task.FromResult((IReadOnlyList<ICharacteristic>)_chars.Cast<ICharacteristic>().ToList());
        }

        #endregion
    }
}
