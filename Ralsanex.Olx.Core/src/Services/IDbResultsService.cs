/*
 * Async data-access contract over three record groups: test records, job records behind the Job
 * prefix, and unsynchronized test records behind the Unsynced prefix. Results come back as
 * records, lists, counts or JSON strings. Targeted deletes return Task<bool> and take an optional
 * logType, while the delete-all methods return a plain Task. The service is IDisposable, so its
 * owner must dispose it, and GetDBFileByteCopy is its only synchronous data member.
 */
using Ralsanex.Olx.Core.Logs;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Olx.Core.Models.TestFlow;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ralsanex.Olx.Core.Services
{
    public interface IDbResultsService : IDisposable
    {
        Task<int> GetNbTestRecordsAsync();

        Task<ITestRecord> FindTestRecordByIdAsync(int id);

        Task<List<ITestRecord>> FindTestRecordsByJobIdAsync(string jobId);

        Task<string> FindOffJobTestRecordsAsJsonAsync();

        Task<int> FindOffJobTestRecordsCountAsync();

        Task<List<ITestRecord>> FindAllPartialOffJobTestRecordsOldestFirstAsync();

        /// <summary>
        /// Paged form: index and length pick a slice of the ordered off-job records, and the AsJson
        /// twin below takes the same pair but returns a single string.
        /// </summary>
        Task<List<ITestRecord>> FindOrderedPartialOffJobTestRecordsAsync(int index, int length);

        Task<string> FindOrderedPartialOffJobTestRecordsAsJsonAsync(int index, int length);

        Task<List<ITestRecord>> FindAllTestRecordsAsync();

        Task<List<string>> FindAllTestRecordFileNameAsync();

        Task<List<string>> FindAllTestRecordJobIdNotNullAndNotOffJobAsync();

        Task<List<string>> FindAllJobIdThatHaveAtLessOneAssociatedFile();

        Task<string> FindAllTestRecordsAsJsonAsync();

        Task<ITestRecord> FindTestRecordByFileNameAsync(string fileName);

        Task<List<int>> FindIDsByJobIdAsync(string jobId);

        Task<int> FindTestCountByJobIdAsync(string jobId);

        Task<ITestRecord> FindLastTestRecordByJobIdAsync(string jobId);

        Task<ITestRecord> FindHighestTestRecordNameByJobIdAsync(string jobId);

        Task<ITestRecord> FindTestRecordByTestIdAsync(string testId, string jobId);

        /// <summary>
        /// This method and the next two each take a testId and jobId pair and return a single
        /// ITestRecord located relative to that test.
        /// </summary>
        Task<ITestRecord> FindPreviousTestRecordOfSpecifiedTestIdAsync(string testId, string jobId);

        Task<ITestRecord> FindNextTestRecordOfSpecifiedTestIdAsync(string testId, string jobId);

        Task<ITestRecord> FindNextUndoneTestRecordOfSpecifiedTestIdAsync(string testId, string jobId);

        /// <summary>
        /// logType defaults to null, so callers may omit it; the other targeted deletes have the
        /// same shape.
        /// </summary>
        Task<bool> DeleteTestRecordAsync(ITestRecord testRecord, Type logType = null);

        Task<bool> DeleteTestRecordByJobIdAsync(string jobId, Type logType = null);

        Task DeleteAllTestRecordsAsync();

        /// <summary>
        /// addInUnsynced defaults to false and actionAfterInsert defaults to null, so a plain call
        /// passes only the record.
        /// </summary>
        Task InsertOrReplaceTestRecordAsync(ITestRecord newTestRecord, bool addInUnsynced = false, Action actionAfterInsert = null);

        Task UpdateTestRecordFileAsync(int id, string newFile);

        /// <summary>
        /// Synchronous, unlike the other data members; IDbSettingsService declares the same byte
        /// copy.
        /// </summary>
        byte[] GetDBFileByteCopy();

        // Register to job
        Task<IJobRecord> JobFindRecordByIdAsync(int id);

        Task<IJobRecord> JobFindRecordByJobIdAsync(string jobId);

        Task<List<IJobRecord>> JobFindAllLightAsync();

        Task JobInsertOrReplaceRecordAsync(IJobRecord jobRecord);

        Task<bool> JobDeleteRecordByJobIdAsync(string jobId, Type logType = null);

        Task JobDeleteAllRecordsAsync();

        /// <summary>
        /// Takes the TestFlow Job model rather than an IJobRecord.
        /// </summary>
        Task JobSyncResultsAccordinglyToJob(Job job);

        /// <summary>
        /// getOnlyLightResult defaults to true, so callers get the light form unless they pass
        /// false.
        /// </summary>
        Task<List<ITestRecordUnsynchronized>> UnsyncedFindAllTestRecordUnsynchronizedOldestFirstAsync(string jobIdToExclude, bool getOnlyLightResult = true);

        Task<List<string>> UnsyncedFindAllJobIdWithMeasurementUnsynchronizedTFSAsync();

        Task<List<string>> UnsyncedFindAllJobIdWithFullDataUnsynchronizedTFSAndMeasurementSynchronizedTFSAsync();

        /// <summary>
        /// This method and the next differ only in the FullData state named in each, Unsynchronized
        /// versus Synchronized; both take jobIdToExclude.
        /// </summary>
        Task<List<ITestRecordUnsynchronized>> UnsyncedFindAllTestRecordUnsynchronizedWithFullDataUnsynchronizedTFSAndMeasurementSynchronizedTFSOldestFirstAsync(string jobIdToExclude);

        Task<List<ITestRecordUnsynchronized>> UnsyncedFindAllTestRecordUnsynchronizedWithFullDataSynchronizedTFSAndMeasurementSynchronizedTFSOldestFirstAsync(string jobIdToExclude);

        Task<List<ITestRecord>> UnsyncedFindAllTestRecordsSummaryUnsynchronizedByJobIdAsync(string jobId);

        Task UnsyncedInsertTestRecordUnsynchronizedAsync(ITestRecordUnsynchronized testRecordUnsynchronized);

        Task<bool> UnsyncedDeleteTestRecordUnsynchronizedByIdAsync(int id, Type logType = null);

        Task<ITestRecord> UnsyncedFindTestRecordUnsynchronizedByResultIdAsync(string resultId);

        /// <summary>
        /// Both flag setters take a resultId and a bool and return an ITestRecord.
        /// </summary>
        Task<ITestRecord> UnsyncedSetSyncedFlagAsync(string resultId, bool synced);

        Task<ITestRecord> UnsyncedSetFullDataSyncedFlagAsync(string resultId, bool synced);

        Task UnsyncedDeleteAllTestRecordsAsync();
    }
}
