/*
 * Builds a page that shows one GroupSubElementsView for each entry in the view model's
 * GroupElementsList, stacked inside groupDetailsStack. The stack is built once in the constructor
 * and rebuilt whenever the view model raises RefreshGroupSubElements. Dispose passes disposal on
 * to the view model.
 */
using Ralsanex.TestFlow.Plugin.OLX.Model;
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
using Ralsanex.TestFlow.Plugin.OLX.Views.Controls;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupElementsView : IDisposePage
    {
        GroupElementsViewModel groupElementsViewModel;
        public GroupElementsView()
        {
            groupElementsViewModel = Factory.IocInstance.Get<GroupElementsViewModel>();
            InitializeComponent();
            BindingContext = groupElementsViewModel;
            // The handler is attached before the first build, so every later refresh from the view
            // model redraws the stack.
            groupElementsViewModel.RefreshGroupSubElements += GroupElementsViewModel_RefreshGroupSubElements;
            GroupDetailsView();
        }

        private void GroupElementsViewModel_RefreshGroupSubElements()
        {
            GroupDetailsView();
        }

        private void GroupDetailsView()
        {
            // Clearing first keeps repeated refreshes from adding duplicate rows. An empty list
            // leaves the stack empty.
            groupDetailsStack.Children.Clear();
            foreach (GroupElementsModel groupElement in groupElementsViewModel.GroupElementsList)
            {
                var result = new GroupSubElementsView();
                // Each child view binds to its own list entry, not to the page's view model.
                result.BindingContext = groupElement;
                groupDetailsStack.Children.Add(result);
            }
        }

        public void Dispose()
        {
            if (groupElementsViewModel != null)
            {
                groupElementsViewModel.Dispose();
            }
        }
    }
}
