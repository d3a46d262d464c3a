/*
 * Exposes battery capacity, charging status, battery health and charger health with change
 * notification, plus actions to show battery info and to restore battery settings.
 */
using System;
using System.ComponentModel;
using Ralsanex.Olx.Core.Models;

namespace Ralsanex.Olx.Core.Services
{
    public interface IBatteryService : INotifyPropertyChanged
    {
        Int32 Capacity { get; }
        BatteryChargingStatus ChargingStatus { get;}
        BatteryHealth BatteryHealth { get; }
        ChargerHealth ChargerHealth { get; }

        void DisplayInfo();
        void RestoreBaterrySettings();
    }
}
