/*
 * Runs a multi-step job creation flow as a stack of pages that follows the bound view model's
 * current step. When the binding context changes, the page resets the view model's modal view,
 * subscribes to its property changes and refreshes once. Each change of the current modal page
 * property schedules a refresh on the UI thread. A refresh reads the current step, gets the step's
 * view and view model from the ViewFactory, and pushes a new toolbar page for them. The None step
 * pops the last pushed page and ends the subscription.
 */
using System;
using System.Threading.Tasks;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Create;
using Ralsanex.TestFlowNGMobile.App.Services;
using Ralsanex.TestFlowNGMobile.App.Views.Create;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views.Create
{
    public class BaseJobTestCreationModalPage : ModalJobCreationBasePage
    {
        /// <summary>
        /// Image file names for the left toolbar control. On Android the cancel icon marks the
        /// template selection step and the back icon marks later steps; iOS uses the white arrow on
        /// every step except template selection.
        /// </summary>
        private const string LEFT_ANDROID_CANCEL_IMAGE = "ic_tfm_createjob_cancel.png";
        private const string LEFT_ANDROID_IMAGE = "ic_tfm_actionbar_back.png";
        private const string LEFT_BUTTON_IMAGE = "ic_tfm_arrow_back_white.png";

        private readonly ViewFactory viewFactory;
        /// <summary>
        /// Kept so the handler can be removed from the previous view model when the binding context
        /// changes.
        /// </summary>
        private BaseJobTestCreationViewModel viewModel;

        /// <summary>
        /// Last page pushed by SetCurrentModelView, or null when none is pushed. The None step uses
        /// it to skip the pop when there is nothing to pop.
        /// </summary>
        private ModalJobCreationPage currentModalView;

        /// <summary>
        /// The root page shows an empty BaseJobTestCreationView under the second-step title; each
        /// step's page is pushed above it.
        /// </summary>
        public BaseJobTestCreationModalPage(ViewFactory viewFactory) : base(viewFactory.Get<BaseJobTestCreationView>(), ResourceTestFlowMobile.CREATE_NEW_JOB_SECOND_STEP)
        {
            this.viewFactory = viewFactory;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Unsubscribe from the old view model first, so a replaced view model can no longer
            // trigger refreshes on this page.
            if (viewModel != null)
                viewModel.PropertyChanged -= ViewModelOnChanged;

            viewModel = BindingContext as BaseJobTestCreationViewModel;

            if (viewModel != null)
            {
                // The modal view is reset before the first refresh, so that refresh draws from the
                // reset state rather than a leftover step.
                viewModel.ResetModalView();
                TaskRunner.Current.RunOnUiThread(RefreshCurrentModalPageView);
                viewModel.PropertyChanged += ViewModelOnChanged;
            }
        }

        private void ViewModelOnChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change while the step is None drops the subscription. The current event
            // is still handled below, so a None change that arrives with the modal page property
            // name still pops the page.
            if (viewModel.CurrentJobTestCreationView == JobTestCreationSteps.None)
            {
                viewModel.PropertyChanged -= ViewModelOnChanged;
            }

            if (e.PropertyName == BaseJobTestCreationViewModel.PropertyCurrentModalPage)
            {
                TaskRunner.Current.RunOnUiThread(RefreshCurrentModalPageView);
            }
        }

        private async Task CurrentModalPageView()
        {
            if (viewModel == null)
                return;

            // Each case except None pushes a new page on top without popping the previous one. A
            // run of three steps therefore stacks three pages, and None pops only the top one.
            switch (viewModel.CurrentJobTestCreationView)
            {
                case JobTestCreationSteps.TemplateSelection:
                {
                    var view = viewFactory.Get<TemplateSelectionPage>();
                    var vm = viewFactory.Get<TemplateListViewModel>();
                    SetCurrentModelView(JobTestCreationSteps.TemplateSelection, view, vm, ResourceTestFlowMobile.GENERAL_NEXT, ResourceTestFlowMobile.GENERAL_CANCEL, ResourceTestFlowMobile.NEW_JOB_TEMPLATE);
                    break;
                }
                case JobTestCreationSteps.CreateJob:
                {
                    var view = viewFactory.Get<JobCreationPage>();
                    var vm = viewFactory.Get<JobCreationViewModel>();

                    // With no template available, the job step is the first step, so it takes the
                    // no-template first-step title instead of the second-step title.
                    var jobRightButtonText = viewModel.IsTemplateAvailable ? ResourceTestFlowMobile.CREATE_NEW_JOB_SECOND_STEP : ResourceTestFlowMobile.CREATE_NEW_JOB_NO_TEMPLATE_FIRST_STEP;

                    SetCurrentModelView(JobTestCreationSteps.CreateJob, view, vm, ResourceTestFlowMobile.GENERAL_NEXT, ResourceTestFlowMobile.GENERAL_CANCEL, jobRightButtonText);
                    break;
                }
                case JobTestCreationSteps.TestLink:
                {
                    var view = viewFactory.Get<TestLinkPage>();
                    var vm = viewFactory.Get<TestLinkViewModel>();
                    // Steps after job creation pass an empty left text. That text is shown only on
                    // the iOS template selection step, so these steps show the back image instead.
                    SetCurrentModelView(JobTestCreationSteps.TestLink, view, vm, ResourceTestFlowMobile.GENERAL_NEXT, string.Empty, vm.DisplayTitle);
                    break;
                }
                case JobTestCreationSteps.AddIdentifier:
                {
                    var view = viewFactory.Get<AddIdentifierPage>();
                    var vm = viewFactory.Get<AddIdentifierViewModel>();
                    SetCurrentModelView(JobTestCreationSteps.AddIdentifier, view, vm, ResourceTestFlowMobile.GENERAL_CREATE, string.Empty, vm.DisplayTitle);
                    break;
                }
                case JobTestCreationSteps.EditIdentifier:
				{
					var view = viewFactory.Get<EditIdentifierPage>();
					var vm = viewFactory.Get<EditIdentifierViewModel>();
					SetCurrentModelView(JobTestCreationSteps.EditIdentifier, view, vm, ResourceTestFlowMobile.GENERAL_DONE, string.Empty, ResourceTestFlowMobile.ADD_TEST_IDENTIFIER_TITLE);
					break;
				}
                case JobTestCreationSteps.TestIdentifier:
                {
                    var view = viewFactory.Get<TestIdentifierPage>();
                    var vm = viewFactory.Get<TestIdentifierViewModel>();
                    // An empty right text leaves the right button without a label, but it still
                    // carries the view model's NextCommand.
                    SetCurrentModelView(JobTestCreationSteps.TestIdentifier, view, vm, string.Empty, string.Empty, ResourceTestFlowMobile.TEST_IDENTIFIER_TYPE_TITLE);
                    break;
                }

                case JobTestCreationSteps.PredefinedSelection:
                {
                    var view = viewFactory.Get<PredefinedListViewPage>();
                    var vm = viewFactory.Get<PredefinedListViewModel>();
                    SetCurrentModelView(JobTestCreationSteps.TestIdentifier, view, vm, string.Empty, string.Empty, vm.SelectedPropertyName);
                    break;
                }


                case JobTestCreationSteps.None:
                {
                    // Nothing was pushed yet, so nothing is popped.
                    if (currentModalView == null)
                        return;

                    await PopAsync(Navigator.UseAnimation);
                    currentModalView = null;
                    break;
                }
            }
        }

        /// <summary>
        /// Builds one step page and pushes it. The content view is bound to the step view model,
        /// and the right button runs its NextCommand. The left control runs its CancelCommand, as a
        /// button on iOS and as a tapped image on Android. On other platforms no left command is
        /// set.
        /// </summary>
        public async void SetCurrentModelView(JobTestCreationSteps jobTestCreationSteps, ContentView contentView, BaseCreationViewModel baseCreationViewModel, string rightText, string leftText, string titleText)
        {
            contentView.BindingContext = baseCreationViewModel;

            currentModalView = new ModalJobCreationPage(contentView, titleText)
            {
                RightCommand = baseCreationViewModel.NextCommand,
                RightText = rightText
            };

            if (Device.RuntimePlatform == Device.iOS)
            {
                currentModalView.LeftCommand = baseCreationViewModel.CancelCommand;
                // On iOS the first step shows the text (cancel) with no image, and every later
                // step shows the arrow image.
                if (JobTestCreationSteps.TemplateSelection == jobTestCreationSteps)
                {
                    currentModalView.LeftButtonImage = null;
                    currentModalView.LeftText = leftText;
                }
                else
                    currentModalView.LeftButtonImage = LEFT_BUTTON_IMAGE;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                currentModalView.LeftAndroidCommand = baseCreationViewModel.CancelCommand;
                currentModalView.LeftAndroidImage = JobTestCreationSteps.TemplateSelection == jobTestCreationSteps ? LEFT_ANDROID_CANCEL_IMAGE : LEFT_ANDROID_IMAGE;
            }
            await PushAsync(currentModalView, Navigator.UseAnimation);
        }

        private async void RefreshCurrentModalPageView()
        {
            await CurrentModalPageView();
        }
    }

    /// <summary>
    /// Empty body shown on the root page beneath the pushed step pages.
    /// </summary>
    public class BaseJobTestCreationView : ContentView
    {
        public BaseJobTestCreationView()
        {

        }
    }
}
