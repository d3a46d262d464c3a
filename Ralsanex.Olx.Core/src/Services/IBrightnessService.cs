/*
 * Exposes a read-write integer Level on a type that also raises PropertyChanged notifications.
 */
using System.ComponentModel;

namespace Ralsanex.Olx.Core.Services
{
    public interface IBrightnessService : INotifyPropertyChanged
    {
        int Level { get; set; }
    }
}
