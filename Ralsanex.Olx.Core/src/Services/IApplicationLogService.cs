/*
 * Application log that appends entries, reads the most recent ones by count or by byte size, and
 * trims the log file by entry count or by size. LogEnabled switches logging on and off.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ralsanex.Olx.Core.Services
{
    public interface IApplicationLogService : INotifyPropertyChanged
    {
        bool LogEnabled { get; set; }

        void AppendNewLogEntry(String newItemToLog);

        String GetLastLogEntriesByNb(Int32 nbOfEntries);

        List<String> GetLastLogEntriesByByte(Int32 size);

        void CleanupLogFileByNb(Int32 nbOfEntriesToKeep);

        void CleanupLogFileByByte(Int32 size);
    }
}
