/*
 * Builds a two-row column header above the test list from the bound header view model. Row 0 holds
 * test names and row 1 holds subtypes. Consecutive items of the same type with non-empty subtypes
 * are merged under one spanning title. The grid is rebuilt only when a different view model
 * instance becomes the binding context. Refresh replaces the previous grid inside the categories
 * strip, and IsTestRepeated tells it how many following items belong to the current run.
 */
using System.Linq;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    class TestListHeaderView : StackLayout
    {
        /// <summary>
        /// Kept so that rebinding the same instance does not rebuild the grid.
        /// </summary>
        private TestHeadersViewModel _viewModel;
        private readonly StackLayout _categories;
        /// <summary>
        /// Remembered so the next Refresh can remove the old grid before adding its replacement.
        /// </summary>
        private Grid _headerGrid;

        public TestListHeaderView()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            Orientation = StackOrientation.Vertical;
            BackgroundColor = Color.LightGray;
            Label jobName = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
            };
            jobName.SetBinding(Label.TextProperty, TestHeadersViewModel.PropertyTitle);
            Children.Add(jobName);

            // Container that Refresh swaps the header grid in and out of.
            _categories = new StackLayout
            {
                Padding = 8,
                BackgroundColor = Color.LightGray,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Orientation = StackOrientation.Horizontal
            };
            Children.Add(_categories);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Rebinding the same instance, or null while already null, leaves the existing grid in
            // place.
            if (ReferenceEquals(_viewModel, BindingContext as TestHeadersViewModel))
            {
                return;
            }
            _viewModel = BindingContext as TestHeadersViewModel;
            Refresh();
        }

        private void Refresh()
        {
            if (_viewModel == null)
            {
                // A binding context that is not a header view model empties the strip. The stale
                // _headerGrid reference is harmless, because removing an absent child does
                // nothing.
                _categories.Children.Clear();
                return;
            }

            if (_headerGrid != null)
            {
                _categories.Children.Remove(_headerGrid);
            }

            // index is the 1-based position of the current item and is used directly as the grid
            // column. repeated counts the items still to come in the current run. listGrouped
            // marks that a run title was just placed.
            var index = 0;
            bool listGrouped = false;
            int repeated = 0;

            // Each item gets one equal star-width column.
            var columns = new ColumnDefinitionCollection();
            for (var i = 0; i < _viewModel.Items.Count; i++)
            {
                var columnDefinition = new ColumnDefinition { Width = GridLength.Star };
                columns.Add(columnDefinition);
            }
            _headerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RowDefinitions =
                {
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Auto}
                },
                ColumnDefinitions = columns,
                ColumnSpacing = 4
            };

            // GroupBy never yields empty groups, so groups is non-empty whenever Items has any
            // element.
            var groups = _viewModel.Items.GroupBy(x => x.TestName).Where(g => g.Any()).Select(y => y.Key).ToList();

            var currentType = "";
            // Counts following items whose subtype label was already placed by the run loop below,
            // so they can be skipped.
            int allreadyShowCount = 0;

            foreach (var test in _viewModel.Items)
            {
                index++;
                // A generic item ends any run in progress.
                if (test.IsTestTypeGeneric())
                {
                    repeated = 0;
                }
                if (repeated > 0)
                {
                    repeated--;
                }
                // This item's subtype was already drawn as part of a run, so nothing more is added
                // for it.
                if (allreadyShowCount > 0)
                {
                    allreadyShowCount--;
                    continue;
                }
                int repeatedCount;
                // Example: items A(type T, sub X), B(type T, sub Y), C(type U, no sub), with A and
                // B sharing a test name. At index 1, IsTestRepeated returns 1, so A's title spans
                // columns 1–2, X goes to (1,1) and Y to (2,1), and allreadyShowCount becomes 1. At
                // index 2, B is skipped. At index 3, C gets its own title and subtype cell.
                if (repeated == 0 && IsTestRepeated(index, _viewModel.Items, out repeatedCount))
                {
                    listGrouped = true;
                    if (test.Type != currentType)
                    {
                        repeated = repeatedCount;
                        Label repeatedTitle = CreateLabel(test.TestName);
                        _headerGrid.Children.Add(repeatedTitle, index, 0);
                        // Spans the first item plus the repeatedCount items that follow it.
                        Grid.SetColumnSpan(repeatedTitle, repeated + 1);
                        currentType = test.Type;
                    }
                }
                else if (repeated == 0)
                {
                    Label singleTitle = CreateLabel(test.TestName);
                    _headerGrid.Children.Add(singleTitle, index, 0);
                    currentType = test.Type;
                }


                // Places the subtype of the first item in the run, then labels the rest of the
                // run.
                if (listGrouped && !string.IsNullOrEmpty(test.SubType))
                {
                    listGrouped = false;
                    if (!test.IsTestTypeGeneric())
                    {
                        Label firstRepeatedSubType = CreateLabel(test.SubType, LineBreakMode.WordWrap, LayoutOptions.Start);
                        _headerGrid.Children.Add(firstRepeatedSubType, index, 1);
                    }

                    bool startAddingTest = false;

                    // Items[j] is the item after position j, because index is 1-based. Its label
                    // therefore goes to column j + 1.
                    for (int j = index; j < (index + repeated); j++)
                    {
                        var subtest = _viewModel.Items[j];
                        // Labels only items with the same test name and a different subtype. The
                        // first non-match after at least one match stops the scan.
                        if (test.TestName.Equals(subtest.TestName) && !test.SubType.Equals(subtest.SubType))
                        {
                            startAddingTest = true;
                            Label lastRepeatedSubType = CreateLabel(subtest.SubType, LineBreakMode.WordWrap, LayoutOptions.End);
                            _headerGrid.Children.Add(lastRepeatedSubType, j + 1, 1);
                            allreadyShowCount++;
                        }
                        else if (startAddingTest)
                        {
                            break;
                        }
                    }
                }
                else if (groups.Count > 0 && repeated == 0)
                {
                    if (!test.IsTestTypeGeneric())
                    {
                        Label generalSubType = CreateLabel(test.SubType, LineBreakMode.WordWrap, LayoutOptions.CenterAndExpand);
                        _headerGrid.Children.Add(generalSubType, index, 1);
                    }

                    if (listGrouped)
                    {
                        listGrouped = false;
                        // Transparent text keeps this label invisible while it still occupies row
                        // 1 at this column.
                        Label defaultTextLabel = CreateLabel("A-B");
                        defaultTextLabel.TextColor = Color.Transparent;
                        _headerGrid.Children.Add(defaultTextLabel, index, 1);
                    }
                }

            }
            _categories.Children.Add(_headerGrid);
        }

        private Label CreateLabel(string text)
        {
            return CreateLabel(text, LineBreakMode.WordWrap, LayoutOptions.CenterAndExpand);
        }

        private Label CreateLabel(string text, LineBreakMode lineBreak, LayoutOptions horizontalLayoutOptions)
        {
            var label = new Label
            {
                HorizontalOptions = horizontalLayoutOptions,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 12,
                FontAttributes = FontAttributes.Bold,
                WidthRequest = TestItemView.ItemWidthRequest,
                LineBreakMode = lineBreak,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = text
            };
            return label;
        }

        /// <summary>
        /// Walks forward from the item after the current one, where index is 1-based. It counts how
        /// many consecutive items keep the previous item's Type while both have non-empty subtypes.
        /// A generic item, a type change, or an empty subtype stops the count. It returns true
        /// exactly when that count is above zero.
        /// </summary>
        private bool IsTestRepeated(int index, System.Collections.Generic.IList<TestHeaderViewModel> testList, out int repeatedCount)
        {
            bool topLevelTestHeaderIsRepeated = false;
            repeatedCount = 0;

            for (int i = index; i < testList.Count; i++)
            {

                if (testList[i].IsTestTypeGeneric())
                {
                    break;
                }
                TestHeaderViewModel subsequentTestType = testList[i];
                // i starts at index, which is at least 1 when called from Refresh, so i - 1 is
                // always a valid position.
                TestHeaderViewModel previousTestType = testList[i - 1];

                if (subsequentTestType.Type != previousTestType.Type
                    || string.IsNullOrEmpty(subsequentTestType.SubType)
                    || string.IsNullOrEmpty(previousTestType.SubType))
                {
                    break;
                }

                repeatedCount++;
                topLevelTestHeaderIsRepeated = true;
            }
            return topLevelTestHeaderIsRepeated;
        }
    }
}
