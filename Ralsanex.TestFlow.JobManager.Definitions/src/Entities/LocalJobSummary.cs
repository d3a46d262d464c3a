/*
 * Holds the job-list line that Job.GetJobSummary fills. The job name is derived from the stored
 * general properties, and Copy duplicates the property list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralsanex.TestFlow.JobManager.Definitions
{
    /// <summary>
    /// One line of the job list (the server's job list line is TFSCommunication.JobSummary).
    /// </summary>
    public class LocalJobSummary : IJobSummary
    {
        public Guid JobId { get; set; }

        /// <summary>
        /// Computed on each read as the Value of the first property whose DisplayName is exactly
        /// "Job". It is empty when there is no such property or the list is null. Example:
        /// properties Job=Site 12 and Region=North give Site 12.
        /// </summary>
        public string JobName => GeneralProperties?.FirstOrDefault(p => p.DisplayName == Job.JobNamePropertyKey)?.Value ?? string.Empty;

        public JobSummaryState JobSummaryState { get; set; }

        public string CreatorApp { get; set; } = string.Empty;

        public int PassTests { get; set; }

        public int FailTests { get; set; }

        public int UnknownTests { get; set; }

        public int UndoneTests { get; set; }

        public bool IsCommentsAvailable { get; set; }

        public bool IsAttachmentAvailable { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsSynced { get; set; }

        public long LastUpdated { get; set; }

        public JobType JobType { get; set; }

        public JobCategory JobCategory { get; set; }

        public DateTime CreationDate { get; set; }

        public string UserComment { get; set; } = string.Empty;

        public string PredefinedComment { get; set; } = string.Empty;

        public List<IGeneralProperty> GeneralProperties { get; set; } = new List<IGeneralProperty>();

        public IJobSummary Copy()
        {
            // Shallow copy with its own property list; the property objects themselves are shared.
            var copy = (LocalJobSummary)MemberwiseClone();
            copy.GeneralProperties = GeneralProperties?.ToList();
            return copy;
        }
    }
}
