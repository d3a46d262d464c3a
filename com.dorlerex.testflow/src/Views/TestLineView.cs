/*
 * Grid row that shows one test item view for each category of a TestLineViewModel. Its columns are
 * rebuilt whenever the binding context changes. Each column is bound to the first test with that
 * CategoryIndex, or hidden when none matches.
 */
using System;
using System.Linq;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Ralsanex.TestFlowNGMobile.App.Services;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    class TestLineView : TestLineViewBase, IDisposable
    {
        private TestLineViewModel _viewModel;
        private TestItemView _testItemView;

        public TestLineView(ViewFactory viewFactory) : base(viewFactory)
        {
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            _viewModel = BindingContext as TestLineViewModel;
            Refresh();
        }

        private void Refresh()
        {
            // With no view model, Refresh(0) only disposes and clears the existing cells.
            if (_viewModel == null)
            {
                Refresh(0);
                return;
            }
            Refresh(_viewModel.CategoriesCount);
        }

        protected override View GetViewForCategory(int categoryIndex)
        {
            // A new view is made for each column, but the field keeps only the latest one, which
            // is the one Dispose releases.
            _testItemView = ViewFactory.Get<TestItemView>();
            // Needs _viewModel to be set; the base calls this only for a positive count, which
            // comes only from a non-null view model.
            var t = _viewModel.Tests.FirstOrDefault(x => x.CategoryIndex == categoryIndex);
            if (t != null)
            {
                _testItemView.BindingContext = t;
                _testItemView.IsVisible = true;
            }
            else
            {
                _testItemView.IsVisible = false;
            }
            return _testItemView;
        }

        public void Dispose()
        {
            _testItemView?.Dispose();
        }
    }
}
