/*
 * Shows the view model's group list by adding one GroupSubElementsView per GroupElementsModel to
 * groupDetailsStack, with each child bound to its item. The list is built once on construction and
 * rebuilt whenever the view model raises RefreshGroupSubElements. Dispose passes disposal on to
 * the view model.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views.Controls;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ralsanex.TestFlow.Plugin.OLX.Model;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupElementsView : ContentView, IDisposePage
    {
        private GroupElementsViewModel groupElementsViewModel;

        public GroupElementsView()
        {
            groupElementsViewModel = Factory.IocInstance.Get<GroupElementsViewModel>();
            InitializeComponent();
            // Set after InitializeComponent so the XAML bindings resolve against the
            // container-supplied view model.
            BindingContext = groupElementsViewModel;

            groupElementsViewModel.RefreshGroupSubElements += GroupElementsViewModel_RefreshGroupSubElements;

            GroupDetailsView();
        }

        private void GroupElementsViewModel_RefreshGroupSubElements()
        {
            GroupDetailsView();
        }

        private void GroupDetailsView()
        {
            // Clearing first makes each refresh replace the children instead of appending
            // duplicates. An empty list leaves the stack empty.
            groupDetailsStack.Children.Clear();
            foreach (GroupElementsModel item in groupElementsViewModel.GroupElementsList)
            {
                GroupSubElementsView subElements = new GroupSubElementsView();
                subElements.BindingContext = item;
                groupDetailsStack.Children.Add(subElements);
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
