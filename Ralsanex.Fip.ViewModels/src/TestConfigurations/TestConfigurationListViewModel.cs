/*
 * Keeps a list of named test configurations with at most one marked selected, and pairs it with an
 * analysis configuration for the test configurations page. The list view model wraps each name in
 * an item and selects the first one at construction. On each later selection it sets IsSelected
 * true only on the item equal to the argument and false on all the others, then raises change
 * notices for the selection and its title. Item highlighting follows IsSelected and is announced
 * again whenever that is set. The filtered subclass adds only an IsEditing flag.
 */
using System.Collections.Generic;
using System.Linq;
using Ralsanex.Mvvm;

namespace Ralsanex.Fip.ViewModels.ViewModels.TestConfigurations
{
    /// <summary>
    /// A test configuration as listed.
    /// </summary>
    public class TestConfigViewModel2 : NotifierObject
    {
        private bool _isSelected;

        public TestConfigViewModel2(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                ChangeProperty(nameof(IsSelected), value, ref _isSelected);
                // IsHighlighted is derived from IsSelected, so listeners must hear that it changed
                // as well; this notice follows every set, whatever ChangeProperty did.
                OnPropertyChanged(nameof(IsHighlighted));
            }
        }

        public bool IsHighlighted
        {
            get { return IsSelected; }
        }
    }

    /// <summary>
    /// The test configurations and the one selected.
    /// </summary>
    public class TestConfigurationListViewModel : NotifierObject
    {
        private TestConfigViewModel2 _selectedTestConfig;

        public TestConfigurationListViewModel(IEnumerable<string> names)
        {
            // ToList builds the items once, so ChangeSelectedTestConfig compares these same
            // instances by reference; a lazy Select would make new items on each enumeration.
            TestConfigurationsList = names.Select(name => new TestConfigViewModel2(name)).ToList();
            // With no names FirstOrDefault gives null, which ChangeSelectedTestConfig ignores, so
            // the selection and title stay null.
            ChangeSelectedTestConfig(TestConfigurationsList.FirstOrDefault());
        }

        public List<TestConfigViewModel2> TestConfigurationsList { get; private set; }

        public TestConfigViewModel2 SelectedTestConfig
        {
            get { return _selectedTestConfig; }
        }

        public string SelectedTestConfigTitle
        {
            get { return _selectedTestConfig?.Name; }
        }

        public void ChangeSelectedTestConfig(TestConfigViewModel2 testConfig)
        {
            // A null argument leaves the current selection and every item's flag as they were.
            if (testConfig == null)
                return;

            // Items are compared by reference, so an instance that is not in the list clears every
            // flag yet still becomes the selection below.
            foreach (var item in TestConfigurationsList)
                item.IsSelected = item == testConfig;

            ChangeProperty(nameof(SelectedTestConfig), testConfig, ref _selectedTestConfig);
            // The title is derived from the selection, so its notice follows the selection's.
            OnPropertyChanged(nameof(SelectedTestConfigTitle));
        }
    }

    public class TestConfigurationFilteredListViewModel : TestConfigurationListViewModel
    {
        public static readonly string IsEditingPropertyName = nameof(IsEditing);

        private bool _isEditing;

        public TestConfigurationFilteredListViewModel(IEnumerable<string> names) : base(names)
        {
        }

        public bool IsEditing
        {
            get { return _isEditing; }
            set { ChangeProperty(IsEditingPropertyName, value, ref _isEditing); }
        }
    }
}

namespace Ralsanex.Fip.ViewModels.ViewModels.TestConfigurations
{
    /// <summary>
    /// The test configurations page: the analysis configuration and the list of test configurations
    /// to pick from.
    /// </summary>
    public class TestConfigurationsViewModel
    {
        public TestConfigurationsViewModel()
        {
            AnalysisConfiguration = new AnalysisConfigurationViewModel();
            // These three fixed names make "SM UPC" the selection at start.
            TestConfigurationList = new TestConfigurationListViewModel(new[] { "SM UPC", "SM APC", "MM UPC" });
        }

        public string AnalysisConfigurationTitle
        {
            get { return "Analysis configuration"; }
        }

        public AnalysisConfigurationViewModel AnalysisConfiguration { get; private set; }

        public bool ShowSelectedTestConfigList
        {
            get { return true; }
        }

        public TestConfigurationListViewModel TestConfigurationList { get; private set; }
    }
}
