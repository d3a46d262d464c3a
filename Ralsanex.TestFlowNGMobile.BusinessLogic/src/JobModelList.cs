/*
 * Keeps one JobModel per job id and lets several observers pull incremental change sets. Update
 * merges a batch of summaries and stamps the models that changed with the next version number. It
 * removes the models missing from the batch, marks them deleted, and raises ListChanged with that
 * version. Each Notifier keeps its own set of known models and the last version it consumed, and
 * GetChanges compares the current snapshot against them. The dictionary also serves as the lock
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.Mvvm;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    public class JobModelList
    {

        public enum ChangeType
        {
            Added,
            Modified,
            Deleted
        }

        public class Change
        {
            public Change(ChangeType changeType, JobModel jobModel)
            {
                this.ChangeType = changeType;
                this.JobModel = jobModel;
            }

            public ChangeType ChangeType
            {
                get;
                private set;
            }

            public JobModel JobModel
            {
                get;
                private set;
            }

        }

        public const string PropertyUpdateCount = "UpdateCount";

        private Dictionary<Guid, JobModel> myJobs = new Dictionary<Guid, JobModel>();

        /// <summary>
        /// Whenever we update we store an increasing integer which represents one atomic version of updates.
        /// The notifier can ask to get the differences from the current version to the last update
        /// </summary>
        private int updateCount = 0;
        /// <summary>
        /// Incremented once per Update call and stamped on every model seen in that batch. A model
        /// whose stamp lags behind after the loop was therefore not in the batch and is treated as
        /// obsolete.
        /// </summary>
        private int refreshCount;

        public JobModelList()
        {
        }

        event EventHandler<int> ListChanged;

        internal void Update(IEnumerable<ExtendedJobSummary> jobModelDataList)
        {
            refreshCount++;
            // The candidate version reaches updateCount only if something changed. Example: with
            // updateCount 4 this is 5; a batch with no changes and no obsoletes leaves updateCount
            // at 4, so the next call computes 5 again.
            int nextUpdateCount = updateCount + 1;
            bool changed = false;
            IEnumerable<Guid> obsoletes = null;

            lock (myJobs)
            {
                foreach (var item in jobModelDataList)
                {
                    var key = item.jobSummary.JobId;
                    JobModel jobModel = null;
                    if (myJobs.ContainsKey(key))
                    {
                        jobModel = myJobs[key];
                    }
                    else
                    {
                        jobModel = new JobModel(item.jobSummary);
                        myJobs[key] = jobModel;
                    }

                    jobModel.RefreshCount = refreshCount;
                    // Only a model that Updated reports as changed gets the new version, and that
                    // stamp is what Notifier.GetChanges compares against its localUpdateCount.
                    if (jobModel.Updated(item))
                    {
                        jobModel.UpdateCount = nextUpdateCount;
                        changed = true;
                    }
                }

                // ToArray materialises the keys so the removals below do not disturb enumeration
                // of the dictionary. Example: with refreshCount 7, a model last stamped 6 was
                // absent from this batch and is removed.
                obsoletes = myJobs.Where(item => item.Value.RefreshCount != refreshCount).Select(item => item.Key).ToArray();
                if (obsoletes != null && obsoletes.Count() > 0)
                {
                    changed = true;
                    foreach (var obsolete in obsoletes)
                    {
                        JobModel removedModel;
                        if (myJobs.Remove(obsolete, out removedModel))
                        {
                            // Removed models are flagged rather than just dropped, because
                            // Notifiers still hold them in their own lists and detect deletions
                            // through IsDeleted.
                            removedModel.MarkDeleted();
                        }
                    }
                }
            }

            if (changed)
            {
                SignalChange(nextUpdateCount);
            }
        }

        private void SignalChange(int nextUpdateCount)
        {
            this.updateCount = nextUpdateCount;

            var handler = ListChanged;
            if (handler != null)
            {
                handler(this, updateCount);
            }
        }

        public IEnumerable<JobModel> Jobs
        {
            get
            {
                lock (myJobs)
                {
                    return this.myJobs.Values.ToArray();
                }
            }
        }

        private void ClearJobs()
        {
            lock (this.myJobs)
            {
                foreach (var job in this.myJobs.Values)
                {
                    job.MarkDeleted();
                }
                this.myJobs.Clear();
            }
        }

        public int Count
        {
            get
            {
                return this.myJobs.Count;
            }
        }

        /// <summary>
        /// Reads the version and the snapshot under the same lock, so a Notifier records the
        /// version that belongs to the models it just received.
        /// </summary>
        private IEnumerable<JobModel> GetJobs(out int updateCount)
        {
            lock (this.myJobs)
            {
                updateCount = this.updateCount;
                return this.myJobs.Values.ToArray();
            }
        }

        public Notifier CreateNotifier()
        {
            return new Notifier(this);
        }

        public class Notifier : NotifierObject
        {
            private readonly JobModelList jobModels;
            /// <summary>
            /// Holds models already reported as Added and not yet reported as Deleted. It starts
            /// empty, so the first GetChanges reports every current model as Added.
            /// </summary>
            private readonly Dictionary<Guid, JobModel> myList;
            private readonly List<Change> changes;
            private bool disposed = false;
            private int localUpdateCount = 0;
            private int parentUpdateCount = 0;

            internal Notifier(JobModelList jobModels)
            {
                this.jobModels = jobModels;
                this.jobModels.ListChanged += this.JobModels_ListChanged;

                var items = jobModels.Jobs; // make sure it's activated

                this.myList = new Dictionary<Guid, JobModel>();
                this.changes = new List<Change>();
            }

            private void JobModels_ListChanged(object sender, int updateCount)
            {
                this.ChangeProperty<int>(PropertyUpdateCount, updateCount, ref parentUpdateCount);
            }

            /// <summary>
            /// myList is emptied before the shared list is cleared, so this notifier does not
            /// report the cleared models as Deleted. After the next Update, every model appears to
            /// it as Added.
            /// </summary>
            public void Reset()
            {
                this.myList.Clear();
                this.changes.Clear();
                this.jobModels.ClearJobs();
            }

            /// <summary>
            /// Deletions are collected first from the models this notifier knows. Then the fresh
            /// snapshot is walked: unknown ids become Added, and known ids whose UpdateCount
            /// exceeds localUpdateCount become Modified. Example: with localUpdateCount 3 and
            /// snapshot version 5, a known model stamped 4 is Modified, one stamped 3 is skipped,
            /// and localUpdateCount becomes 5.
            /// </summary>
            public IEnumerable<Change> GetChanges()
            {
                try
                {
                    // So, we first have to determine which ones are deleted
                    foreach (var item in this.myList.Values.Where(x => x.IsDeleted).ToArray())
                    {
                        this.changes.Add(new Change(ChangeType.Deleted, item));
                        this.myList.Remove(item.JobId);
                    }

                    int nextUpdateCount;

                    foreach (var item in this.jobModels.GetJobs(out nextUpdateCount))
                    {
                        // we want to see if this one was added or modified
                        if (this.myList.ContainsKey(item.JobId))
                        {
                            if (item.UpdateCount > this.localUpdateCount)
                            {
                                // if its in our list and it's update count is greater then ours, then we know it's modified
                                this.changes.Add(new Change(ChangeType.Modified, item));
                            }
                            // otherwise nothing has changed
                        }
                        else
                        {
                            this.myList[item.JobId] = item;
                            this.changes.Add(new Change(ChangeType.Added, item));
                        }
                    }

                    this.localUpdateCount = nextUpdateCount;

                    return this.changes.ToArray();
                }
                finally
                {
                    // The changes list is only scratch space; clearing it in finally keeps entries
                    // from this call, or from a call that threw, out of the next result.
                    this.changes.Clear();
                }
            }

            public override void Dispose()
            {
                if (!disposed)
                {
                    this.disposed = true;
                    base.Dispose();
                    this.jobModels.ListChanged -= this.JobModels_ListChanged;
                }
            }
        }
    }
}
