/*
 * Engineering contract with two log buffers, one for general entries and one for GC entries, each
 * with append, read and clear members. It also holds read-write switches and numbers, which
 * observers can track through INotifyPropertyChanged.
 */
using Ralsanex.Olx.Core.Logs;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ralsanex.Olx.Core.Services
{
    public interface IEngineeringService : INotifyPropertyChanged
    {
        // Engineering Log
        bool LogEnabled { get; set; }

        void AppendNewLogEntry(LogEngineering newItemToLog);

        /// <summary>
        /// This is a read-only property that returns a List, even though its name starts with Get.
        /// </summary>
        List<LogEngineering> GetLastLogEntries { get; }

        void ClearLog();

        int LogQuantity { get; set; }

        // GC Log
        void AppendNewGCLogEntry(LogEngineering newItemToLog);

        List<LogEngineering> GetLastGCLogEntries { get; }

        void ClearGCLog();


        bool ContinuousAcquisitionEnabled { get; set; }

        bool KeepAllMeasurementDataEnabled { get; set; }

        int DelayBetweenEachAcquisition { get; set; }

        bool TestMeasurementsNameLoop { get; set; }

        bool SoftwareUpdateForceGetServers { get; set; }

        int GCDisplayedEvents { get; set; }

        bool GCLogActivated { get; set; }

        bool ForceGC { get; set; }
        
        double RunGCFor { get; set; }
    }
}
