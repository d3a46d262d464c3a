/*
 * Runs a report-creation flow as a modal navigation stack driven by the bound view model's
 * CurrentReportGenerationView step. When the binding context changes, the page detaches from the
 * old view model, resets the new one's step to None and then listens for its property changes.
 * Each change of the step is passed to the UI thread. For Template or Report it pushes a freshly
 * built ModalReportGenerationPage, and for None it pops the pushed page. SetCurrentModelView wires
 * the child view model's NextCommand and CancelCommand to the toolbar buttons, with the cancel
 * control shaped per platform.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Create;
using Ralsanex.TestFlowNG.ViewModels.Reports;
using Ralsanex.TestFlowNG.ViewModels.Report;
using Ralsanex.TestFlowNGMobile.App.CustomControls;
using Ralsanex.TestFlowNGMobile.App.Services;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.MobileResources;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views.Reports
{
    public class BaseReportGenerationModalPage : ModalReportGenerationBasePage
    {
        /// <summary>
        /// Android shows cancel as this icon in the toolbar instead of a text button.
        /// </summary>
        private const string LEFT_ANDROID_CANCEL_IMAGE = "ic_tfm_createjob_cancel.png";
        private readonly ViewFactory viewFactory;

        private BaseReportGenerationViewModel viewModel;
        /// <summary>
        /// Page most recently pushed by SetCurrentModelView; the None step pops only while this is
        /// set, then clears it, so a second None does nothing.
        /// </summary>
        private ModalReportGenerationPage currentModalView;

        /// <summary>
        /// The root page shows an empty BaseReportCreationView under a toolbar titled with the
        /// report details text; each step's page is pushed on top of it.
        /// </summary>
        public BaseReportGenerationModalPage(ViewFactory viewFactory) : base(viewFactory.Get<BaseReportCreationView>(), ResourceTestFlowMobile.REPORT_DETAILS)
        {
            this.viewFactory = viewFactory;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Unsubscribe from the previous view model first so one model's changes never drive
            // navigation for another.
            if (viewModel != null)
                viewModel.PropertyChanged -= ViewModelOnChanged;

            viewModel = BindingContext as BaseReportGenerationViewModel;

            if (viewModel != null)
            {
                // The step is set to None before the handler is attached, so this assignment
                // cannot trigger a pop.
                viewModel.CurrentReportGenerationView = ReportGenerationSteps.None;
                viewModel.PropertyChanged += ViewModelOnChanged;
                viewModel.ResetModalView();
            }
        }

        private void ViewModelOnChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Once the step reaches Report or None the handler detaches itself; this call still
            // handles the current change below, but later changes are no longer observed.
            if (viewModel.CurrentReportGenerationView == ReportGenerationSteps.Report ||
                viewModel.CurrentReportGenerationView == ReportGenerationSteps.None)
            {
                viewModel.PropertyChanged -= ViewModelOnChanged;
            }

            if (e.PropertyName == nameof(viewModel.CurrentReportGenerationView))
            {
                // Navigation must run on the UI thread; the lambda is async so the push or pop is
                // awaited there.
                TaskRunner.Current.RunOnUiThread(async () => await CurrentModalPageView());
            }
        }

        private async Task CurrentModalPageView()
        {
            if (viewModel == null)
                return;

            // The step is read once so that every branch acts on the same value.
            ReportGenerationSteps step = viewModel.CurrentReportGenerationView;

            switch (step)
            {
                case ReportGenerationSteps.Template:
                    {
                        var reportTemplateCreationView = viewFactory.Get<ReportTemplateSelectionView>();
                        var reportTemplateCreationViewModel = viewFactory.Get<ReportTemplateSelectionViewModel>();

                        SetCurrentModelView(
                            reportTemplateCreationView,
                            reportTemplateCreationViewModel,
                            ResourceTestFlowMobile.GENERAL_CREATE,
                            ResourceTestFlowMobile.GENERAL_CANCEL,
                            ResourceTestFlowMobile.REPORT_DETAILS);

                        break;
                    }
                case ReportGenerationSteps.Report:
                    {
                        var reportGenerationCreationView = viewFactory.Get<ReportGenerationView>();
                        var reportGenerationCreationViewModel = viewFactory.Get<ReportGenerationViewModel>();

                        // The report step passes an empty right text, so the Next button shows no
                        // label, and the title comes from the child view model's report name.
                        SetCurrentModelView(
                            reportGenerationCreationView,
                            reportGenerationCreationViewModel,
                            string.Empty,
                            ResourceTestFlowMobile.GENERAL_CANCEL,
                            reportGenerationCreationViewModel.TitleReportName);
                        break;
                    }
                case ReportGenerationSteps.None:
                    {
                        // Nothing was pushed yet, so there is nothing to pop.
                        if (currentModalView == null)
                            return;

                        await PopAsync(Navigator.UseAnimation);
                        currentModalView = null;
                        break;
                    }
            }
        }

        /// <summary>
        /// Builds a toolbar page around contentView, binds both to the same child view model and
        /// pushes it; async void means callers cannot await the push or catch its errors.
        /// </summary>
        public async void SetCurrentModelView(ContentView contentView, BaseCreationViewModel baseReportGenerationViewModel, string rightText, string leftText, string titleText)
        {
            contentView.BindingContext =  baseReportGenerationViewModel;

            currentModalView = new ModalReportGenerationPage(contentView, titleText)
            {
                RightCommand = baseReportGenerationViewModel.NextCommand,
                RightText = rightText
            };

            // iOS gets a text cancel button, Android an image with a tap gesture; other platforms
            // get no left action.
            if (Device.RuntimePlatform == Device.iOS)
            {
                currentModalView.LeftCommand = baseReportGenerationViewModel.CancelCommand;
                currentModalView.LeftText = leftText;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                currentModalView.LeftAndroidCommand = baseReportGenerationViewModel.CancelCommand;
                currentModalView.LeftAndroidImage = LEFT_ANDROID_CANCEL_IMAGE;
            }

            await PushAsync(currentModalView, Navigator.UseAnimation);
        }
    }
}
