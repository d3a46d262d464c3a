/*
 * Lists the test categories of a job as header view models for display. LoadJob rebuilds the
 * single Items collection in place, so bound views follow through collection change events. Each
 * header is a thin read-only wrapper that forwards its values from one ITestCategory, including
 * the ids of the previous and next objects.
 */
using Ralsanex.Mvvm;
using System.Collections.ObjectModel;

using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Tests
{
    public class TestHeadersViewModel : BaseViewModel
    {
        public static readonly string PropertyItems = "Items";
        public static readonly string PropertyTitle = "Title";

        public ObservableCollection<TestHeaderViewModel> Items { get; private set; }

        public TestHeadersViewModel()
        {
            Items = new ObservableCollection<TestHeaderViewModel>();
        }

        /// <summary>
        /// Always clears first, so a job without test identifiers or with null categories leaves an
        /// empty list instead of the previous job's headers.
        /// </summary>
        public void LoadJob(IJob job)
        {
            Items.Clear();

            if (job.TestIdentifiers.Count == 0 || job.TestCategories == null)
                return;

            foreach (var testCategory in job.TestCategories)
            {
                Items.Add(new TestHeaderViewModel(testCategory));
            }
        }

        public string Title
        {
            get { return ResourceTestFlowMobile.IDENTIFIERS; }
        }
    }

    /// <summary>
    /// Every property reads through to the wrapped category on each access; nothing is copied or
    /// cached here.
    /// </summary>
    public class TestHeaderViewModel : BaseViewModel
    {
        public ITestCategory TestCategory { get; private set; }

        public TestHeaderViewModel(ITestCategory testCategory)
        {
            TestCategory = testCategory;
        }

        public string TestName
        {
            get
            {
                return TestCategory.DisplayName;
            }
        }

        public System.Guid TestId
        {
            get
            {
                return TestCategory.ObjectUniqueIdentifier;
            }
        }

        public string Type
        {
            get
            {
                return TestCategory.Type;
            }
        }

        public string SubType
        {
            get
            {
                return TestCategory.SubType;
            }
        }

        public System.Guid PreviousObjectUniqueIdentifier
        {
            get
            {
                return TestCategory.PreviousObjectUniqueIdentifier;
            }
        }

        public System.Guid NextObjectUniqueIdentifier
        {
            get
            {
                return TestCategory.NextObjectUniqueIdentifier;
            }
        }

        public static readonly string PropertyType = "Type";
        public static readonly string PropertySubType = "SubType";

        /// <summary>
        /// Delegates the generic check to TestCategories for the wrapped category.
        /// </summary>
        public bool IsTestTypeGeneric()
        {
            return TestCategories.IsGeneric(TestCategory);
        }
    }
}
