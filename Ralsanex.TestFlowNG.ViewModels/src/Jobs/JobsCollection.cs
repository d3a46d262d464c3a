/*
 * Holds the loaded job view models ordered by creation date and lets background code read and
 * change them. Additions and removals are marshalled to the UI thread and done under a lock, and
 * every read takes a snapshot list under the same lock, so callers iterate a copy while the
 * collection may change. The bulk operations (unchecking, refreshing sync status, asking whether a
 * test may quit, unloading) all work over such snapshots, so the per-job calls run outside the
 * lock.
 */
using System;
using System.Collections.Generic;
using Ralsanex.Mvvm;
using System.Collections.ObjectModel;
using System.Linq;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Tests; 
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Jobs
{
    public class JobsCollection : ObservableCollection<JobViewModel>
    {
        private readonly object _collectionLock = new object();
        public void AddJob(JobViewModel jobViewModel, Action onJobAdded)
        {
            TaskRunner.Current.RunOnUiThread(() =>
            {
                lock (_collectionLock)
                {
                    // Inserts before the first job created strictly later, so equal dates keep
                    // arrival order; e.g. existing dates 1, 3, 5 and a new date 3 give index 2,
                    // after the existing 3. With no later job it is appended.
                    var newJobCreationDate = jobViewModel.Model.CreationDate;
                    int insertIndex = -1;
                    for (var index = 0; index < Count; index++)
                    {
                        if (this[index].Model.CreationDate > newJobCreationDate)
                        {
                            insertIndex = index;
                            break;
                        }
                    }

                    if (insertIndex < 0)
                    {
                        Add(jobViewModel);
                    }
                    else
                    {
                        Insert(insertIndex, jobViewModel);
                    }

                    // The callback runs on the UI thread while the lock is still held.
                    onJobAdded();
                }
            });
        }


        /// <summary>
        /// Returns the match at once while removal and disposal happen later on the UI thread;
        /// returns null when no job has that identifier.
        /// </summary>
        public JobViewModel RemoveJob(Guid jobGuid, Action onJobRemoved)
        {
            // The lookup runs on a locked copy on the caller's thread, so a job added but not
            // yet inserted is not found.
            var matchedItem = GetJobs().FirstOrDefault(x => x.JobGuid == jobGuid);

            if (matchedItem == null)
            {
                return null;
            }

            TaskRunner.Current.RunOnUiThread(() =>
            {
                lock (_collectionLock)
                {
                    Remove(matchedItem);
                    onJobRemoved();
                }
                // Disposed outside the lock, after the callback has run.
                matchedItem.Dispose();
            });
            return matchedItem;
        }

        public List<JobViewModel> GetCheckedJobs()
        {
            lock (_collectionLock)
            {
                return this.Where(x => x.IsChecked).ToList();
            }
          
        }

        public List<JobViewModel> GetJobs()
        {
            lock (_collectionLock)
            {
                return this.ToList();
            }

        }

        public void UncheckedJobs()
        {
            var checkedJobs = GetCheckedJobs();
            foreach (var jobVm in checkedJobs)
            {
                jobVm.IsChecked = false;
            }
        }
        public void RefreshJobsSyncStatus()
        {
            var jobs = GetJobs();
            foreach (var jobVm in jobs)
            {
                jobVm.RefreshSyncStatus();
            }
        }

        /// <summary>
        /// Returns the first non-None message in collection order, so later jobs are not asked once
        /// one objects.
        /// </summary>
        public DialogMessage CanQuitOrExecuteNewTest(TestItemViewModel currentTest)
        {

            var jobs = GetJobs();
            foreach (var jobVm in jobs)
            {
                var result = jobVm.CanQuitOrExecuteNewTest(currentTest);
                if (result != DialogMessage.None)
                {
                    return result;
                }
            }

            return DialogMessage.None;
        }

        public void UnloadJobs()
        {
            var jobs = GetJobs();
            foreach (var jobVm in jobs)
            {
                jobVm.Unload();
            }
        }
    }
}
