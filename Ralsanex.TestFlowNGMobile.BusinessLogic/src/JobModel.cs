/*
 * Wraps one job summary for the UI. Most properties read straight from the current summary, named
 * properties go through GetProperty, and the sync flags are kept alongside. Updated swaps in a
 * newer ExtendedJobSummary and reports whether the compared fields changed, with the first call
 * always reporting true; it raises no change notification itself. MarkDeleted sets a local flag
 * that IsDeleted combines with the summary's flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    /// <summary>
    /// The UI snapshot of one job of the JobModelList, filled from the job summary and the sync
    /// state of its ExtendedJobSummary.
    /// </summary>
    public class JobModel : NotifierObject
    {
        private IJobSummary jobSummary;
        private bool syncingUp;
        private bool syncingDown;
        private bool isDeleted;
        private bool initialized;

        public JobModel(IJobSummary jobSummary)
        {
            this.jobSummary = jobSummary;
            // JobId is taken once from the first summary, and Updated never changes it.
            this.JobId = jobSummary.JobId;
        }

        public Guid JobId { get; private set; }

        public int RefreshCount { get; set; }

        public int UpdateCount { get; set; }

        public string Job => this.GetProperty(DefaultPropertyKeys.Job);

        public string Company => this.GetProperty(DefaultPropertyKeys.Company);

        public string Customer => this.GetProperty(DefaultPropertyKeys.Customer);

        public string LocationA => this.GetProperty(DefaultPropertyKeys.LocationA);

        public string LocationB => this.GetProperty(DefaultPropertyKeys.LocationB);

        public string OperatorA => this.GetProperty(DefaultPropertyKeys.OperatorA);

        public string OperatorB => this.GetProperty(DefaultPropertyKeys.OperatorB);

        public DateTime? DueDate
        {
            get
            {
                DateTime dueDate;
                // DateTime.TryParse uses the current culture, so an empty property or text that
                // does not parse gives null rather than a default date.
                if (DateTime.TryParse(this.GetProperty(DefaultPropertyKeys.DueDate), out dueDate))
                {
                    return dueDate;
                }
                return null;
            }
        }

        /// <summary>
        /// The visible custom properties in display order.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> CustomProperties
        {
            get
            {
                // A null property list counts as empty. OrderBy is stable, so properties with
                // equal Order keep their list order.
                return (this.jobSummary.GeneralProperties ?? new List<IGeneralProperty>())
                    .Where(x => x.Category == GeneralPropertyCategory.Custom && x.Visible)
                    .OrderBy(x => x.Order)
                    .Select(x => new KeyValuePair<string, string>(x.DisplayName, x.Value))
                    .ToList();
            }
        }

        public JobCategory JobCategory => this.jobSummary.JobCategory;

        public JobCategory Category => this.jobSummary.JobCategory;

        public JobType JobType => this.jobSummary.JobType;

        public DateTime CreationDate => this.jobSummary.CreationDate;

        public long LastUpdated => this.jobSummary.LastUpdated;

        public string UserComment => this.jobSummary.UserComment;

        public string PredefinedComment => this.jobSummary.PredefinedComment;

        public bool HasAttachments => this.jobSummary.IsAttachmentAvailable;

        public int PassCount => this.jobSummary.PassTests;

        public int FailCount => this.jobSummary.FailTests;

        public int UnknownCount => this.jobSummary.UnknownTests;

        public int UndoneCount => this.jobSummary.UndoneTests;

        public bool IsSynced => this.jobSummary.IsSynced;

        /// <summary>
        /// The local mark from MarkDeleted is never cleared. Once set, the job stays deleted even
        /// if a later summary says otherwise.
        /// </summary>
        public bool IsDeleted => this.isDeleted || this.jobSummary.IsDeleted;

        public bool SyncingUp => this.syncingUp;

        public bool SyncingDown => this.syncingDown;

        /// <summary>
        /// Whether the given value differs from the job's general property of that name.
        /// </summary>
        public bool GeneralPropertyChanged(string key, string value)
        {
            // A null value counts as empty, and string.Equals compares ordinally and
            // case-sensitively. With no general properties, null and an empty string both report
            // no change, while "abc" against "ABC" reports a change.
            return !string.Equals(this.GetProperty(key), value ?? string.Empty);
        }

        public void MarkDeleted()
        {
            this.isDeleted = true;
            this.OnPropertyChanged(nameof(IsDeleted));
        }

        /// <summary>
        /// Takes the newest summary and sync state; returns whether anything the UI shows changed.
        /// </summary>
        internal bool Updated(ExtendedJobSummary extendedJobSummary)
        {
            IJobSummary previous = this.jobSummary;
            IJobSummary current = extendedJobSummary.jobSummary;
            // Only these fields are compared. A summary that differs only in, for example, test
            // counts or comments reports false, yet the properties still return the new values.
            // The local deleted mark is not part of the comparison.
            bool changed = previous.LastUpdated != current.LastUpdated
                           || previous.IsSynced != current.IsSynced
                           || previous.IsDeleted != current.IsDeleted
                           || previous.JobCategory != current.JobCategory
                           || this.syncingUp != extendedJobSummary.SyncingUp
                           || this.syncingDown != extendedJobSummary.SyncingDown
                           || !this.initialized;
            // This is set after changed is computed, so only the first call is forced to true.
            this.initialized = true;
            this.jobSummary = current;
            this.syncingUp = extendedJobSummary.SyncingUp;
            this.syncingDown = extendedJobSummary.SyncingDown;
            return changed;
        }

        private string GetProperty(string key)
        {
            // With no general properties the result is the empty string, and
            // GetDefaultPropertyValue is not called.
            return this.jobSummary.GeneralProperties == null ? string.Empty : this.jobSummary.GetDefaultPropertyValue(key);
        }
    }
}
