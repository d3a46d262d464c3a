/*
 * Disposable power-state handle. SystemRequired is read-write, and StartAutoClearSystemRequired
 * takes a TimeSpan for clearing it, with a matching stop call. Events report power mode changes
 * and high temperature warnings.
 */
using Ralsanex.Olx.Core.Models;
using System;

namespace Ralsanex.Olx.Core.Services
{
    public interface IPowerManagerStateService : IDisposable
    {
        event EventHandler<PowerModeChangedEventArgs> PowerModeChanged;

        bool SystemRequired { get; set; }

        void ResetIdleTimer();

        void StartAutoClearSystemRequired(TimeSpan systemRequiredTime);

        void StopAutoClearSystemRequired();

        event EventHandler HighTemperatureWarning;
    }
}
