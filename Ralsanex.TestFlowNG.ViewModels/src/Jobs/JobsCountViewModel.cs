/*
 * Holds a job count and its display text; setting JobsCount rebuilds TotalJobsCount from a
 * resource format string, and only that text raises a change notification.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Jobs
{
    public class JobsCountViewModel : BaseViewModel
    {
        #region Fields

        public static readonly string PropertyTotalJobsCount = "TotalJobsCount";

        private string totalJobsCount;
        private int jobsCount;

        #endregion

        #region Bindable Properties

        public int JobsCount
        {
            get { return this.jobsCount; }
            set
            {
                // Stored first so the formatted text uses the new value.
                this.jobsCount = value;
                this.TotalJobsCount = string.Format(ResourceTestFlowMobile.TOTAL_JOBS_COUNT, this.jobsCount);
            }
        }

        public string TotalJobsCount
        {
            get { return totalJobsCount; }
            private set { ChangeProperty(PropertyTotalJobsCount, value, ref totalJobsCount); }
        }

        #endregion
    }
}
