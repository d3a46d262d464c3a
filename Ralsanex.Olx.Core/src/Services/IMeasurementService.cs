/*
 * Starts a measurement asynchronously with a bool result and stops it synchronously; state and
 * type are read-write, and the allowed types come as a read-only array.
 */
using Ralsanex.Olx.Core.Models;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Ralsanex.Olx.Core.Services
{
    public interface IMeasurementService : INotifyPropertyChanged
    {
        Task<bool> StartAsync();

        void Stop();

        MeasurementState MeasurementState { get; set; }

        MeasurementType MeasurementType { get; set; }

        MeasurementType[] AvailableMeasurementTypes
        {
            get;
        }
    }
}
