/*
 * Holds one row of the test grid: an identifier, the test items that belong to it, the header
 * count and the delete command, plus a bindable selection flag. Only Selected raises change
 * notifications in this class.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlowNG.ViewModels.Tests
{
    public class TestLineViewModel : BaseViewModel
    {
        public static readonly string PropertyAggregatedIdentifier = "AggregatedIdentifier";
        public static readonly string PropertyDeleteCommand = "DeleteCommand";
        public static readonly string PropertySelected = "Selected";

        private bool _selected;

        /// <summary>
        /// This is a new collection copied from the list passed in, so later changes to that list
        /// are not reflected here.
        /// </summary>
        public ObservableCollection<TestItemViewModel> Tests { get; private set; }

        /// <summary>
        /// The number of headers when the registry built this line; it is not updated afterwards.
        /// </summary>
        public int CategoriesCount { get; private set; }

        public TestLineViewModel(ITestIdentifier identifier, List<TestItemViewModel> testList, int categoriesCount, Commands.DeleteIdentifierCommand deleteCommand)
        {
            Identifier = identifier;
            CategoriesCount = categoriesCount;
            Tests = new ObservableCollection<TestItemViewModel>(testList);
            DeleteCommand = deleteCommand;
        }

        public ITestIdentifier Identifier { get; private set; }

        public string AggregatedIdentifier
        {
            get
            {
                // Read through to the identifier on each get, with no change notification of its
                // own.
                return Identifier.AggregatedIdentifier;
            }
        }

        public ICommand DeleteCommand { get; private set; }

        public bool Selected
        {
            get
            {
                return _selected;
            }
            set 
            { 
                ChangeProperty(PropertySelected, value, ref _selected);
            }
        }
    }
}
