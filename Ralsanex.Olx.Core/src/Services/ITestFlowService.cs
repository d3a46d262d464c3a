/*
 * Job workflow contract. It exposes read-only job state (a light job list, the current job and its
 * ids) and a settable int CurrentJobDbId. Its methods load a job file or Job into the database,
 * save, clear, and query unsynced records, and property changes can be observed.
 */
using Ralsanex.Olx.Core.Models;
using Ralsanex.Olx.Core.Models.TestFlow;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Ralsanex.Olx.Core.Services
{
    public interface ITestFlowService : INotifyPropertyChanged
    {
        bool SynchronizingInProgress { get; }

        bool AllowToStartNewJobSynchronisation { get; set; }

        IJobRecord[] JobsLight { get; }

        IJobRecord CurrentJob { get; }

        string CurrentJobId { get; }

        string CurrentJobIdMixOffJobInJob { get; }

        int CurrentJobDbId { get; set; }

        Task JobOpenFileAndPushItInDbAsync(string filePath);

        Task<IJobRecord> JobPushItInDbAsync(Job newJob);

        void SaveJobFile(string filePath, Job job);

        void ClearAllJob();

        void GetUnsyncTestRecordsSummary(string jobId);

        void GetUnsyncTestRecord(string resultId);

        void DeleteJobNotifications(string jobId);
    }
}
