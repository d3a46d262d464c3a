/*
 * Shows the tests of a job: a header row, a list of test lines, a job status bar and a
 * synchronization indicator, all bound to properties of the page's TestListViewModel. The toolbar
 * always offers adding a test. Android adds four secondary menu commands, and other platforms add
 * a single menu icon. Swiping a line switches the toolbar into delete mode: add and menu are
 * hidden, and a delete button acts on the swiped line. Cancel, delete or leaving the page restores
 * the normal toolbar. Going back is vetoed when the view model reports a dialog to show.
 */
using Ralsanex.Mvvm;
using Ralsanex.Mvvm.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Ralsanex.TestFlowNGMobile.App.CustomControls;
using Ralsanex.TestFlowNGMobile.App.Services;
using Ralsanex.TestFlowNGMobile.App.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Ralsanex.TestFlowNGMobile.App.Views
{
    class TestListPage:ContentPage, IValidateGoBackPage
    {
        private readonly TestFlowDialogService dialogService;
        private readonly ViewFactory viewFactory;
        /// <summary>
        /// Created once but added to the toolbar only while a line is swiped.
        /// </summary>
        private readonly ToolbarItem deleteItem;
        private readonly ToolbarItem pdfReportItem;
        private readonly ToolbarItem addTest;
        private readonly ToolbarItem moreTestItem;
        private readonly ToolbarItem completeJobItem;
        private readonly ToolbarItem commentJobItem;
        private readonly ToolbarItem attachmentJobItem;
        /// <summary>
        /// The line that was last swiped and will be removed by the delete button. OnDelete clears
        /// it after use.
        /// </summary>
        private TestLineViewModel testLineViewModel;


        public TestListPage(ViewFactory viewFactory, TestFlowDialogService testDialogService, SynchronizationStatusViewModel synchronizationStatusViewModel)
        {
            this.dialogService = testDialogService;
            this.viewFactory = viewFactory;

            // Keeps content inside the iOS safe area.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Ralsanex.TestFlowNGMobile.MobileResources.ResourceTestFlowMobile.GENERAL_BACK);
            this.SetBinding(Xamarin.Forms.Page.TitleProperty, TestListViewModel.PropertyTitle);

            addTest = new ToolbarItem
            {
                Icon = "ic_tfm_createjob.png",
            };
            // The command comes from the page's TestListViewModel through binding.
            addTest.SetBinding(MenuItem.CommandProperty, TestListViewModel.PropertyAddTestCommand);
            ToolbarItems.Add(addTest);

            deleteItem = new ToolbarItem
            {
                Command = new DelegateCommand(OnDelete),
                Text = Ralsanex.TestFlowNGMobile.MobileResources.ResourceTestFlowMobile.GENERAL_DELETE,
                Icon = "ic_tfm_delete_white.png"
            };

            // On Android, the report, complete, comment and attachment commands go into the
            // secondary menu. Elsewhere, those fields stay null and only moreTestItem exists.
            if (Device.RuntimePlatform == Device.Android)
            {
                pdfReportItem = new ToolbarItem
                {
                    Text = Ralsanex.TestFlowNGMobile.MobileResources.ResourceTestFlowMobile.GenerateReport,
                    Order = ToolbarItemOrder.Secondary
                };
                pdfReportItem.SetBinding(MenuItem.CommandProperty, TestListViewModel.PropertyGenerateReportCommand);
                ToolbarItems.Add(pdfReportItem);

                completeJobItem = new ToolbarItem
                {
                    Text = Ralsanex.TestFlowNGMobile.MobileResources.ResourceTestFlowMobile.CompleteJob,
                    Order = ToolbarItemOrder.Secondary
                };
                completeJobItem.SetBinding(MenuItem.CommandProperty, TestListViewModel.PropertyCompleteJobCommand);
                ToolbarItems.Add(completeJobItem);

                commentJobItem = new ToolbarItem
                {
                    Text = Ralsanex.TestFlowNGMobile.MobileResources.ResourceTestFlowMobile.COMMENT_JOB,
                    Order = ToolbarItemOrder.Secondary
                };
                commentJobItem.SetBinding(MenuItem.CommandProperty, TestListViewModel.PropertyCommentJobCommand);
                ToolbarItems.Add(commentJobItem);

                attachmentJobItem = new ToolbarItem
                {
                    Text = Ralsanex.TestFlowNGMobile.MobileResources.ResourceTestFlowMobile.ATTACHMENT_JOB,
                    Order = ToolbarItemOrder.Secondary
                };
                attachmentJobItem.SetBinding(MenuItem.CommandProperty, TestListViewModel.PropertyAttachmentJobCommand);
                ToolbarItems.Add(attachmentJobItem);
            }
            else
            {
                moreTestItem = new ToolbarItem
                {
                    Order = ToolbarItemOrder.Primary,
                    Icon = "menuIcon.png",
                };
                moreTestItem.SetBinding(MenuItem.CommandProperty, TestListViewModel.PropertyMoreTestCommand);
                ToolbarItems.Add(moreTestItem);
            }

            // The root row-direction flex layout holds, in order: headers, the lines list, status,
            // then synchronization status.
            var layout = new FlexLayout
            {
                Direction = FlexDirection.Row,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            FlexLayout.SetGrow(layout, 1);

            var headers = viewFactory.Get<TestListHeaderView>();
            headers.VerticalOptions = LayoutOptions.Start;
            headers.Padding = new Thickness(4, 2, 0, 0);
            // The header view receives the view model's Headers object as its binding context,
            // which triggers its grid rebuild.
            headers.SetBinding(BindingContextProperty, TestListViewModel.PropertyHeaders);
            layout.Children.Add(headers);

            var linesLayout = new FlexLayout
            {
                Direction = FlexDirection.Row,
            };
            FlexLayout.SetGrow(linesLayout, 1);
            var list = new TestLineListView
            {
                SeparatorVisibility = SeparatorVisibility.Default,
                RefreshAllowed = true,
                HasUnevenRows = true,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                ItemTemplate = new DataTemplate(CreateCell),
                SelectionMode = ListViewSelectionMode.None,
            };
            // The list's binding context becomes Lines. ItemsSource then binds to Items on that
            // lines view model, not on the page's view model.
            list.SetBinding(BindingContextProperty, TestListViewModel.PropertyLines);
            list.SetBinding(Xamarin.Forms.ListView.ItemsSourceProperty, TestLinesViewModel.PropertyItems);
            FlexLayout.SetGrow(list, 1);
            linesLayout.Children.Add(list);
            layout.Children.Add(linesLayout);

            var status = new StatusAndIdentifiersCountView
            {
                VerticalOptions = LayoutOptions.End,
            };
            status.SetBinding(BindingContextProperty, TestListViewModel.PropertyStatus);
            var tapGestureReconizer = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1,
            };
            // This command is resolved against the status view's binding context, the page's
            // Status object, which it inherits from the view.
            tapGestureReconizer.SetBinding(TapGestureRecognizer.CommandProperty, Ralsanex.TestFlowNG.ViewModels.Jobs.JobStatusViewModel.PropertyDisplayStatusCommand);
            status.GestureRecognizers.Add(tapGestureReconizer);
            layout.Children.Add(status);

            // Given its view model directly instead of through binding, so it does not follow the
            // page's binding context.
            var synchronizationStatusView = new SynchronizationStatus { BindingContext = synchronizationStatusViewModel };
            layout.Children.Add(synchronizationStatusView);
            Content = layout;
        }

        /// <summary>
        /// Called by the DataTemplate for each new cell. Every cell reports swipes and cancels back
        /// to this page so the toolbar can switch modes.
        /// </summary>
        private object CreateCell()
        {
            var cell = viewFactory.Get<TestLineViewCell>();
            cell.OnSwipAction = OnSwipe;
            cell.OnCancelAction = RemoveDeleteItem;
            return cell;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The verdict refresh is started off the UI thread each time the page appears.
            TaskRunner.Current.RunNotOnUiThread(UpdateTestsVerdict);
        }


        protected override void OnDisappearing()
        {
            // Leaving the page drops delete mode and clears the swiped line's selection.
            RemoveDeleteSelection();
            base.OnDisappearing();
        }

        private void UpdateTestsVerdict()
        {
            // Runs on a background thread. If no TestListViewModel is bound, nothing happens.
            if (!(BindingContext is TestListViewModel viewModel))
            {
                return;
            }
            viewModel.UpdateTestsVerdict();
        }


        /// <summary>
        /// Without a bound view model, navigation is always allowed.
        /// </summary>
        public bool CanGoBack()
        {
            if (!(BindingContext is TestListViewModel viewModel))
            {
                return true;
            }

            // DialogMessage.None means nothing blocks leaving.
            var dialogId = viewModel.CanQuit();
            if (dialogId == DialogMessage.None)
            {
                return true;
            }

            // Shows the returned dialog and cancels this back navigation.
            dialogService.ShowDialog(dialogId);
            return false;
        }

        /// <summary>
        /// Remembers the swiped line as the delete target. On non-Android, pdfReportItem and
        /// completeJobItem are null and are not added to the toolbar.
        /// </summary>
        private void OnSwipe(TestLineViewModel testLinesViewModel)
        {
            // The target is replaced on each swipe, so only the most recent swiped line is
            // deleted.
            testLineViewModel = testLinesViewModel;
            if (ToolbarItems.Contains(moreTestItem))
            {
                ToolbarItems.Remove(moreTestItem);
            }
            if (pdfReportItem != null && !ToolbarItems.Contains(pdfReportItem))
            {
                ToolbarItems.Add(pdfReportItem);
            }
            if (completeJobItem != null && !ToolbarItems.Contains(completeJobItem))
            {
                ToolbarItems.Add(completeJobItem);
            }
            // Add and menu are hidden while delete is showing, and RemoveDeleteItem puts them
            // back. Re-added items are appended to the end of the collection.
            if (ToolbarItems.Contains(addTest))
            {
                ToolbarItems.Remove(addTest);
            }
            if (!ToolbarItems.Contains(deleteItem))
            {
                ToolbarItems.Add(deleteItem);
            }
        }

        private void OnDelete()
        {
            // The toolbar is restored before the null check, so pressing delete always leaves
            // delete mode, even without a target.
            RemoveDeleteItem();
            if (testLineViewModel == null)
            {
                return;
            }
            // The line's own DeleteCommand receives the line itself as its parameter. The target
            // is then cleared so a second press does nothing.
            testLineViewModel.DeleteCommand.Execute(testLineViewModel);
            testLineViewModel = null;
        }


        /// <summary>
        /// This does nothing unless delete is showing, so a cancel with no swipe leaves the toolbar
        /// alone. On non-Android the more item is restored here.
        /// </summary>
        private void RemoveDeleteItem()
        {
            if (!ToolbarItems.Contains(deleteItem))
            {
                return;
            }
            ToolbarItems.Remove(deleteItem);
            if (moreTestItem != null && !ToolbarItems.Contains(moreTestItem))
            {
                ToolbarItems.Add(moreTestItem);
            }
            if (pdfReportItem != null && !ToolbarItems.Contains(pdfReportItem))
            {
                ToolbarItems.Add(pdfReportItem);
            }
            if (completeJobItem != null && !ToolbarItems.Contains(completeJobItem))
            {
                ToolbarItems.Add(completeJobItem);
            }
            if (!ToolbarItems.Contains(addTest))
            {
                ToolbarItems.Add(addTest);
            }
        }

        /// <summary>
        /// Unlike OnDelete, this keeps testLineViewModel set and only marks it unselected.
        /// </summary>
        private void RemoveDeleteSelection()
        {
            RemoveDeleteItem();
            if (testLineViewModel != null)
            {
                testLineViewModel.Selected = false;
            }
        }
    }
}
