/*
 * Builds a template picker whose layout depends on the platform: a grey grid on iOS and a
 * scrolling vertical stack on Android, each starting with a bold heading and a running loader.
 * When a selection view model becomes the binding context, the view subscribes to its property
 * changes and queues the template fetch off the UI thread. Once the view model reports templates
 * received, the loader is removed and the platform's list is added on the UI thread, and the
 * handler is detached so the list is built once per subscription. On other platforms neither
 * layout is built and the content is left unset.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Reports;
using Ralsanex.TestFlowNGMobile.App.CustomControls;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Xamarin.Forms;
using System.ComponentModel;
using Ralsanex.TestFlowNG.ViewModels.Report;

namespace Ralsanex.TestFlowNGMobile.App.Views.Reports
{
    /// <summary>
    /// Template picker step. It shows a loading indicator while the view model fetches templates
    /// off the UI thread, then shows an iOS list or an Android radio group.
    /// </summary>
    public class ReportTemplateSelectionView : ContentView
    {
        /// <summary>
        /// Longest template name the Android radio group shows, passed in as its display limit.
        /// </summary>
        public const int MAX_TEMPLATE_CHARACTER_DISPLAY_LENGTH = 25;
        /// <summary>
        /// Built only on iOS and null elsewhere; row 0 holds the heading and row 1 holds the
        /// loader, then the template list.
        /// </summary>
        private readonly Grid iOsMainGrid;
        /// <summary>
        /// Built only on Android; its children run heading, loader, then the radio group appended
        /// once templates arrive.
        /// </summary>
        private readonly StackLayout androidTemplateLinkLayout;

        /// <summary>
        /// Reassigned on every binding context change; it is null when the context is another type,
        /// which the queued fetch checks before calling.
        /// </summary>
        private ReportTemplateSelectionViewModel viewModel;

        /// <summary>
        /// One instance shared by whichever layout is built, so HideActivityLoader can remove it by
        /// reference.
        /// </summary>
        private ActivityIndicator activityLoader;

        public ReportTemplateSelectionView()
        {
            // Created before the platform branch so either layout can take it as a child.
            activityLoader = new ActivityIndicator
            {
                IsRunning = true,
                Color = Color.FromHex("#009dd6"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // The same platform test is repeated in both UI helpers, and they must agree, because
            // each branch touches only the field it built here.
            if (Device.RuntimePlatform == Device.iOS)
            {
                iOsMainGrid = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    IsVisible = true,
                    BackgroundColor = Color.FromHex("#efeff4"),
                    ColumnDefinitions = {
                        new ColumnDefinition
                        {
                            // A single star column makes every row span the full width.
                            Width = GridLength.Star
                        } },
                    RowDefinitions = {
                        new RowDefinition
                        {
                            // Three auto-height rows are declared; only rows 0 and 1 are filled in
                            // this view, so row 2 takes no space.
                            Height = GridLength.Auto
                        },
                    new RowDefinition
                        {
                            Height = GridLength.Auto
                        },
                    new RowDefinition
                        {
                             Height = GridLength.Auto
                        }
                    }
                };
                StackLayout templateNameLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(10, 10, 0, 10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    Children =
                    {
                        new Label
                        {
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.End,
                            BackgroundColor = Color.Transparent,
                            LineBreakMode = LineBreakMode.TailTruncation,
                            TextColor = Color.Gray,
                            FontAttributes = FontAttributes.Bold,
                            Text = ResourceTestFlowMobile.TEMPLATE
                        }
                    }
                };

                // The heading goes in column 0, row 0, above the loader's cell.
                iOsMainGrid.Children.Add(templateNameLayout, 0, 0);


                // The loader fills row 1 and is later swapped for the template list in the same
                // row.
                iOsMainGrid.Children.Add(activityLoader, 0, 1);


                Content = iOsMainGrid;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                // Unlike the fixed grey iOS heading, this label takes its colour from the
                // application's main foreground colour.
                var androidTemplateLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    BackgroundColor = Color.Transparent,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = TestFlowNgMobileApplication.MainForegroundColor(),
                    Text = ResourceTestFlowMobile.TEMPLATE,
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold
                };

                androidTemplateLinkLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(10, 5, 0, 10),
                    Children =
                    {
                        androidTemplateLabel,
                        activityLoader,
                    }
                };


                // The stack sits inside a scroll view so a long radio group can scroll rather than
                // run off the screen.
                var scrollView = new ScrollView
                {
                    Content = androidTemplateLinkLayout

                };
                Content = scrollView;
            }
        }

        #region Binding UI

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The as-cast yields null for any other context type, which skips both the
            // subscription and the fetch.
            viewModel = BindingContext as ReportTemplateSelectionViewModel;

            if (viewModel != null)
            {
                // The handler is attached before the fetch is queued, so an early result is seen.
                // Each rebinding adds another handler.
                viewModel.PropertyChanged += ViewModel_PropertyChanged;
                // Templates are fetched off the UI thread; the null-conditional call covers the
                // view model being set to null before the task runs.
                TaskRunner.Current.RunNotOnUiThread(
                    () =>
                    {
                        viewModel?.GetReportTemplate();
                    });
            }
        }

        #endregion

        /// <summary>
        /// Runs on whatever thread raises PropertyChanged, so every UI change here is handed to the
        /// UI thread rather than done inline.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // On the first change that reports templates received, the loader is removed, the
            // handler is detached and the list is built once.
            var changedViewModel = (ReportTemplateSelectionViewModel)sender;
            // If one change reports both received and error, both branches run; removing a handler
            // that is already detached is a no-op for a C# event.
            if (changedViewModel.IsTemplateReceived)
            {
                // Hiding and building are queued as two separate actions, in this order, so the
                // loader is removed before the list is added.
                TaskRunner.Current.RunOnUiThread(HideActivityLoader);

                changedViewModel.PropertyChanged -= ViewModel_PropertyChanged;

                TaskRunner.Current.RunOnUiThread(UpdateTemplateListUi);
            }

            // On error only the handler is detached; the loader keeps spinning.
            if (changedViewModel.IsErrorOccured)
            {
                changedViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            }
        }

        /// <summary>
        /// The else branch covers every platform other than Android and works on the iOS grid.
        /// </summary>
        private void HideActivityLoader()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                androidTemplateLinkLayout.Children.Remove(activityLoader);
            }
            else
            {
                iOsMainGrid.Children.Remove(activityLoader);
            }
        }

        /// <summary>
        /// The iOS list goes into grid row 1, the cell the loader has just left, so the auto row
        /// resizes to the list.
        /// </summary>
        private void UpdateTemplateListUi()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // No binding is set on the list here; it inherits this view's binding context.
                var reportList = new ReportTemplateListView
                {
                    IsVisible = true
                };

                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.White,
                    Children =
                    {
                        reportList
                    }
                };

                iOsMainGrid.Children.Add(layout, 0, 1);
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                // The constant 25 is passed as the group's display limit for template names.
                BindableRadioGroup< ReportTemplateViewModel> templateOption = new BindableRadioGroup<ReportTemplateViewModel>(MAX_TEMPLATE_CHARACTER_DISPLAY_LENGTH);
                // Binds to ReportTemplateList on the inherited binding context, which is the
                // selection view model.
                templateOption.SetBinding(BindableRadioGroup<ReportTemplateViewModel>.ItemsSourceProperty, "ReportTemplateList", BindingMode.TwoWay);

                // Appended after the heading, so once the loader is gone the radio group sits
                // directly below the heading label.
                androidTemplateLinkLayout.Children.Add(templateOption);
            }
        }
    }
}
