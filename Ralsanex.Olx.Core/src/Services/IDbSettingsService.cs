/*
 * Async store for ISettingRecord entries keyed by a string id. It offers single and params-array
 * inserts, an update, a delete that returns a bool, and a synchronous byte copy of the database
 * file; owners must dispose it.
 */
using Ralsanex.Olx.Core.Models;
using System;
using System.Threading.Tasks;

namespace Ralsanex.Olx.Core.Services
{
    public interface IDbSettingsService : IDisposable
    {
        Task<int> GetNbSettingRecordsAsync();

        Task<ISettingRecord> FindSettingRecordByIdAsync(string id);

        Task InsertSettingRecordAsync(ISettingRecord settingRecord);

        Task InsertSettingRecordsAsync(params ISettingRecord[] settingRecords);

        Task UpdateSettingRecordAsync(ISettingRecord settingRecord);

        Task<bool> DeleteSettingRecordByIdAsync(string id);

        Task DeleteAllSettingRecordsAsync();

        byte[] GetDBFileByteCopy();
    }
}
