/*
 * Shows the job list or a not-logged-in view, and sets visibility, toolbar items and a progress
 * dialog from a JobsViewModel's LoggedIn, LoggingValidated and IsEmpty state.
 * OnBindingContextChanged moves the page's PropertyChanged subscription to the new view model and
 * recomputes that state. Later model changes are marshalled to the UI thread through TaskRunner.
 * An upload progress service switches between two status bars that share the bottom grid row. The
 * progress dialog is held while login is not yet validated and is dropped whenever the page
 * disappears.
 */
using System;
using System.ComponentModel;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.App.CustomControls;
using Ralsanex.TestFlowNGMobile.App.Tools;
using Ralsanex.TestFlowNGMobile.App.Views.Common;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Services;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNG.ViewModels.Definitions.Dialog;
using Ralsanex.Mvvm;
using Ralsanex.Mvvm.Dialog;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Ralsanex.TestFlowNGMobile.App.Views.Jobs
{
    internal class JobsListPage : ContentPage
    {
        private readonly ToolbarItem _editToolBarItem;
        private readonly ToolbarItem createJobToolBarItem;
        private readonly NotLoggedInView _notLoggedInView;
        private readonly TestFlowDialogService _dialogService;
        /// <summary>
        /// Subscribed once in the constructor; its IsUploadInprogress value decides which of the
        /// two bottom status bars is shown.
        /// </summary>
        private ResultFileUploadProgressService resultFileUploadProgressService;
        private readonly Grid _notloggedInGrid;
        private readonly SynchronizationStatus synStatus;
        private readonly ResultFileUploadProgressView uploadSynStatus;
        /// <summary>
        /// Handle of the open progress dialog, non-null only while it is shown; it is created and
        /// disposed only inside RefreshProgress on the UI thread.
        /// </summary>
        private IProgressHandle _loggingProgress;
        private JobsViewModel _viewModel;
        private readonly Label _noActiveJobsLabel;
        private readonly JobsListView<JobCellSync> _jobList;
        /// <summary>
        /// Wanted state of the progress dialog, written before each RefreshProgress call and read
        /// by it.
        /// </summary>
        private bool _displayProgress;

        public JobsListPage(TestFlowDialogService dialogService, ResultFileUploadProgressService resultFileUploadProgressService)
        {
            _dialogService = dialogService;
            this.resultFileUploadProgressService = resultFileUploadProgressService;
            this.resultFileUploadProgressService.PropertyChanged += ResultFileUploadProgressServicePropertyChanged;
            On<iOS>().SetUseSafeArea(true);

            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, ResourceTestFlowMobile.GENERAL_BACK);

            _editToolBarItem = new ToolbarItem
            {
                Icon = "ic_tfm_edit_white.png",
                Order = ToolbarItemOrder.Primary
            };

            _editToolBarItem.SetBinding(MenuItem.CommandProperty, JobsViewModel.PropertyEditJobCommand);

            // Priority 1 orders it after the edit item among primary toolbar items.
            createJobToolBarItem = new ToolbarItem
            {
                Icon = "ic_tfm_createjob.png",
                Order = ToolbarItemOrder.Primary,
                Priority = 1
            };
            createJobToolBarItem.SetBinding(MenuItem.CommandProperty, JobsViewModel.PropertyCreateJobCommand);

            Title = ResourceTestFlowMobile.GENERAL_JOBS;

            _noActiveJobsLabel = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["DORLEREXGrayColor"],
                Text = ResourceTestFlowMobile.NO_ACTIVE_JOBS
            };

            _jobList = new JobsListView<JobCellSync>();

            var mainStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    _noActiveJobsLabel,
                    _jobList
                }
            };

            // This bar and uploadSynStatus both go into grid row 2, and their initial visibility
            // is opposite, so exactly one of them shows at a time.
            synStatus = new SynchronizationStatus
            {
                IsVisible = !this.resultFileUploadProgressService.IsUploadInprogress
            };

            synStatus.SetBinding(BindingContextProperty, JobsViewModel.PropertySynchronizationStatus);

            uploadSynStatus = new ResultFileUploadProgressView
            {
                IsVisible = this.resultFileUploadProgressService.IsUploadInprogress
            };
            // Bound by name to the view model's ResultFileUploadProgress, while its visibility
            // comes from the upload service rather than the binding.
            uploadSynStatus.SetBinding(BindingContextProperty, "ResultFileUploadProgress");

            var jobsCountView = new JobsCountView() { VerticalOptions = LayoutOptions.End };
            jobsCountView.SetBinding(BindingContextProperty, "JobsCountViewModel");

            // Row 0 takes all remaining height for the list, row 1 is 28 units for the job count,
            // row 2 is 25 units for the status bars.
            var loggedInGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = true,
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    }
                },
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Star)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(28, GridUnitType.Absolute)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(25, GridUnitType.Absolute)
                    }
                }
            };

            // Starts hidden and is shown only by the delayed block in RefreshControlsVisibility,
            // once login is validated and the user is not logged in.
            _notloggedInGrid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                },
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
                }
            };

            loggedInGrid.Children.Add(mainStackLayout, 0, 0);
            loggedInGrid.Children.Add(jobsCountView, 0, 1);
            loggedInGrid.Children.Add(synStatus, 0, 2);
            loggedInGrid.Children.Add(uploadSynStatus, 0, 2);
            // Visibility follows LoggedIn directly, while the not-logged-in grid beside it is
            // switched in code.
            loggedInGrid.SetBinding(IsVisibleProperty, JobsViewModel.PropertyLoggedIn);

            _notLoggedInView = new NotLoggedInView { IsVisible = true};
            _notloggedInGrid.Children.Add(_notLoggedInView, 0, 0);

            Content = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    loggedInGrid,
                    _notloggedInGrid
                }
            };
        }

        /// <summary>
        /// Unsubscribes from the old view model first, so a replaced model's events no longer reach
        /// this page. It refreshes before subscribing, so the page matches the new model right
        /// away. If the context is not a JobsViewModel, _viewModel becomes null and the page shows
        /// its empty-label state.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (_viewModel != null)
            {
                _viewModel.PropertyChanged -= ViewModelOnChanged;
            }

            _viewModel = BindingContext as JobsViewModel;

            RefreshControlsVisibility();

            if (_viewModel != null)
            {
                _viewModel.PropertyChanged += ViewModelOnChanged;
            }         
        }

        /// <summary>
        /// Visibility is recomputed only for the three state properties. The job count is copied
        /// only when JobsUpdated, LoggedIn and LoggingValidated are all true; for example,
        /// JobsUpdated while logging is still unvalidated leaves the count unchanged.
        /// </summary>
        private void ViewModelOnChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == JobsViewModel.PropertyLoggedIn
                || e.PropertyName == JobsViewModel.PropertyLoggingValidated
                || e.PropertyName == JobsViewModel.PropertyIsEmpty)
            {
                TaskRunner.Current.RunOnUiThread(RefreshControlsVisibility);
            }
            if (e.PropertyName == JobsViewModel.PropertyJobsUpdated && _viewModel.JobsUpdated && _viewModel.LoggedIn && _viewModel.LoggingValidated)
            {
                TaskRunner.Current.RunOnUiThread(() => _viewModel.JobsCountViewModel.JobsCount = _viewModel.Jobs.Count);
            }
        }

        /// <summary>
        /// Swaps the two status bars whenever the upload flag changes, keeping exactly one visible.
        /// </summary>
        void ResultFileUploadProgressServicePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsUploadInprogress")
            {
                TaskRunner.Current.RunOnUiThread(()=>
                { 
                    uploadSynStatus.IsVisible = resultFileUploadProgressService.IsUploadInprogress;
                    synStatus.IsVisible = !resultFileUploadProgressService.IsUploadInprogress;
                });
            }
        }

        /// <summary>
        /// Chooses one of three states. With no model or unvalidated login, the empty label shows
        /// and the list and not-logged-in grid are hidden. Validated and logged in shows the list
        /// or the label depending on IsEmpty; for example, IsEmpty true shows only the label.
        /// Validated but not logged in shows the not-logged-in grid after a delay.
        /// </summary>
        private void RefreshControlsVisibility()
        {
            if (_viewModel == null ||
                !_viewModel.LoggingValidated)
            {
                _noActiveJobsLabel.IsVisible = true;
                _jobList.IsVisible = false;
                _notloggedInGrid.IsVisible = false;
            }
            else if (_viewModel.LoggedIn)
            {
                _notloggedInGrid.IsVisible = false;
                _jobList.IsVisible = !_viewModel.IsEmpty;
                _noActiveJobsLabel.IsVisible = _viewModel.IsEmpty;
            }
            else
            {
                // The not-logged-in view appears after one second on a background task. The
                // delayed block re-checks the state and does nothing if it changed during that
                // second.
                TaskRunner.Current.Run(() =>
                {
                    TaskRunner.Current.Sleep(1000);

                    TaskRunner.Current.RunOnUiThread(() =>
                    {
                        if (_viewModel == null || !_viewModel.LoggingValidated || _viewModel.LoggedIn)
                        {
                            return;
                        }
                        _notloggedInGrid.IsVisible = true;
                        _jobList.IsVisible = false;
                        _noActiveJobsLabel.IsVisible = false;
                    });
                });
            }

            // Runs for every branch immediately, so toolbar items are removed at once even when
            // the not-logged-in view appears one second later.
            RefreshProgressStatus();
            RefreshToolbarItems();
        }

        private void RefreshProgressStatus()
        {
            // The dialog is wanted only while a model exists and its login is not yet validated; a
            // null model means no dialog.
            _displayProgress = _viewModel != null && !_viewModel.LoggingValidated;
            RefreshProgress();
        }

        /// <summary>
        /// Idempotent on the UI thread: it opens at most one dialog while _displayProgress is true
        /// and disposes and clears it otherwise, so repeated calls neither stack nor
        /// double-dispose.
        /// </summary>
        private void RefreshProgress()
        {
            TaskRunner.Current.RunOnUiThread(() =>
            {
                if (_displayProgress)
                {
                    if (_loggingProgress == null)
                    {
                        _loggingProgress = _dialogService.DisplayProgress("", false);
                    }
                }
                else
                {
                    if (_loggingProgress != null)
                    {
                        _loggingProgress.Dispose();
                        _loggingProgress = null;
                    }
                }
            });
        }

        /// <summary>
        /// The Contains checks keep each item in the toolbar at most once, so repeated refreshes
        /// add or remove nothing twice.
        /// </summary>
        private void RefreshToolbarItems()
        {
            if (_viewModel != null && _viewModel.LoggedIn)
            {
                if (!ToolbarItems.Contains(_editToolBarItem))
                {
                    ToolbarItems.Add(_editToolBarItem);
                }
                if (!ToolbarItems.Contains(createJobToolBarItem))
                {
                    ToolbarItems.Add(createJobToolBarItem);
                }
            }
            else
            {
                if (ToolbarItems.Contains(_editToolBarItem))
                {
                    ToolbarItems.Remove(_editToolBarItem);
                }
                if (ToolbarItems.Contains(createJobToolBarItem))
                {
                    ToolbarItems.Remove(createJobToolBarItem);
                }
            }
        }

        /// <summary>
        /// Without a view model nothing is started. Otherwise it starts the first-time
        /// synchronization and restores the progress dialog that OnDisappearing may have closed.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_viewModel == null)
            {
                return;
            }

            _viewModel.ActivateFirstTimeSynchronization();

            RefreshProgressStatus();
        }

        /// <summary>
        /// Closes the dialog without touching the view model; OnAppearing recomputes
        /// _displayProgress from the model's state.
        /// </summary>
        protected override void OnDisappearing()
        {
            _displayProgress = false;
            RefreshProgress();

            base.OnDisappearing();
        }
    }
}
