/*
 * Drives the manual-result entry flow as a series of modal pages, one for each step the bound view
 * model reports in CurrentManualResultView. When the binding context changes, it moves its
 * PropertyChanged subscription to the new view model, calls ResetModalView on it and schedules a
 * render of the current step on the UI thread. Each later change of that step triggers another
 * render. A render resolves a view and view model for the step and pushes them wrapped in a new
 * ModalManualResultPage. When the step is None, it unsubscribes, re-enables the manual entry
 * command and pops the modal state if a page was pushed.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.Plugin.Opm.Commands;
using Ralsanex.TestFlow.Plugin.Opm.Model;
using Ralsanex.TestFlow.Plugin.Opm.Resources;
using Ralsanex.TestFlow.Plugin.Opm.Navigation;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.ManualResult;
using Ralsanex.TestFlow.Plugin.Opm.Views.Converter;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Button = Xamarin.Forms.Button;
using TypeConverter = System.ComponentModel.TypeConverterAttribute;
using OpmResources = Ralsanex.TestFlow.Plugin.Opm.Resources.Resources;
using Xamarin.Forms.Internals;

using System.Threading.Tasks;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.ManualResult
{
    public class BaseManualResultModalPage : ModalManualResultBasePage
    {
        private const string LEFT_ANDROID_IMAGE = "ic_tfm_actionbar_back.png";
        private const string LEFT_BUTTON_IMAGE = "ic_tfm_arrow_back_white.png";

        /// <summary>
        /// Used only when the step reaches None, and only if a page was pushed, to pop the modal
        /// state.
        /// </summary>
        private readonly ApplicationStates applicationStates;
        /// <summary>
        /// Holds the page pushed for the latest step; null means nothing has been pushed since the
        /// last None, which decides whether PopModalState runs.
        /// </summary>
        private ModalManualResultPage currentModalView;
        /// <summary>
        /// The view model this page is subscribed to; it is kept so the handler can be removed from
        /// it when the binding context changes.
        /// </summary>
        private BaseManualResultCreationViewModel viewModel;

        /// <summary>
        /// Re-enabled through ChangeCanExecute(true) once the flow reaches None.
        /// </summary>
        private readonly ManualEntryCommand manualEntryCommand;

        public BaseManualResultModalPage(ApplicationStates applicationStates, 
            ManualEntryCommand manualEntryCommand,
            BaseManualResultCreationViewModel baseManualResultCreationViewModel,
            Factory factory) : base(factory.Get<BaseManualResultView>(), OpmResources.ManualResultTitle)
        {
            // Stored before BindingContext is assigned, so the unsubscribe step in
            // OnBindingContextChanged runs against this instance; it was never subscribed, so the
            // removal does nothing.
            viewModel = baseManualResultCreationViewModel;

            this.applicationStates = applicationStates;
            this.manualEntryCommand = manualEntryCommand;

            // Assigning BindingContext runs OnBindingContextChanged, which subscribes to the view
            // model and schedules the first step's page.
            BindingContext = viewModel;
        }
        
        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();

            // Detaching from the previous view model stops it from driving this page after a
            // context switch.
            if (viewModel != null) {
                viewModel.PropertyChanged -= ViewModelOnChanged;
            }
            
            viewModel = BindingContext as BaseManualResultCreationViewModel;

            if (viewModel != null) {
                // The reset happens before the step is read, so the page rendered is the step the
                // view model reports after its reset.
                viewModel.ResetModalView();
                // Pushing pages must happen on the UI thread, so the render is posted there
                // instead of being awaited in this override.
                TaskRunner.Current.RunOnUiThread(async () => {
                   await CurrentModalPageView();
                });
                viewModel.PropertyChanged += ViewModelOnChanged;
            }
        }
        private void ViewModelOnChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            // Only changes to the current step re-render; every other property change is ignored.
            if (e.PropertyName == nameof(viewModel.CurrentManualResultView))
            {
                TaskRunner.Current.RunOnUiThread(async () => {
                    await CurrentModalPageView();
                });
            }
        }

        /// <summary>
        /// Reads the current step and, for the four input steps, resolves a view and view model
        /// from Factory.IocInstance and hands them to SetCurrentModelView. Only the ManualResult
        /// step passes Save and Cancel texts; the Type, Wavelength and Verdict steps pass empty
        /// strings and their own title. No other step values are handled.
        /// </summary>
        async Task CurrentModalPageView() {
            if (viewModel == null) {
                return;
            }
            var currentManualResultView = viewModel.CurrentManualResultView;
            switch (currentManualResultView) {
                case ManualResultSteps.ManualResult:
                    var manualResultView = Factory.IocInstance.Get<ManualResultView>();
                    var manualResultViewModel = Factory.IocInstance.Get<ManualResultViewModel>();
                    SetCurrentModelView(currentManualResultView, manualResultView, manualResultViewModel,
                        OpmResources.ManualResultSave, OpmResources.ManualResultCancel, OpmResources.ManualResultTitle);
                    // SetCurrentModelView is async void, so this call runs as soon as it reaches
                    // its await, which can be before the push has finished.
                    manualResultView.FocusResult(manualResultViewModel.SelectedResult, false);
                    break;
                case ManualResultSteps.Type:
                    ManualResultTypeView manualResultTypeView = Factory.IocInstance.Get<ManualResultTypeView>();
                    ManualResultTypeViewModel manualResultTypeViewModel = Factory.IocInstance. Get<ManualResultTypeViewModel>();
                    SetCurrentModelView(currentManualResultView, manualResultTypeView, manualResultTypeViewModel,
                        "", "",OpmResources.ManualResultType);
                    break;
                case ManualResultSteps.Wavelength:
                    ManualResultWavelengthView manualResultWavelengthView = Factory.IocInstance.Get<ManualResultWavelengthView>();
                    ManualResultWavelengthViewModel manualResultWavelengthViewModel = Factory.IocInstance. Get<ManualResultWavelengthViewModel>();
                    SetCurrentModelView(currentManualResultView, manualResultWavelengthView, manualResultWavelengthViewModel,
                        "", "", OpmResources.ManualResultWavelength);
                    break;
                case ManualResultSteps.Verdict:
                    ManualResultVerdictView manualResultVerdictView = Factory.IocInstance.Get<ManualResultVerdictView>();
                    ManualResultVerdictViewModel manualResultVerdictViewModel = Factory.IocInstance.Get<ManualResultVerdictViewModel>();
                    SetCurrentModelView(currentManualResultView, manualResultVerdictView, manualResultVerdictViewModel, 
                        "", "", OpmResources.ManualResultVerdict);
                    break;
                // Ends the flow. Unsubscribing means later step changes are ignored until a new
                // binding context arrives. If nothing was pushed, nothing is popped; clearing the
                // field afterwards makes a later None pop nothing.
                case ManualResultSteps.None:
                {
                    viewModel.PropertyChanged -= ViewModelOnChanged;
                    manualEntryCommand.ChangeCanExecute(true);
                    if (currentModalView == null) {
                        return;
                    }
                    applicationStates.PopModalState();
                    currentModalView = null;
                    break;
                }
            }
        }

        /// <summary>
        /// Binds the content view to its view model, wraps it in a new titled modal page and pushes
        /// it with animation. On the ManualResult step, the right button runs NextCommand and shows
        /// rightText, and on iOS the left button runs CancelCommand and shows leftText. On other
        /// steps, iOS gets only a left CancelCommand button shown as the back-arrow image. Android
        /// gets CancelCommand with the action-bar back image on every step. For example, a Type
        /// step on Android has only the back action and no right button.
        /// </summary>
        public async void SetCurrentModelView(ManualResultSteps manualResultSteps, 
            ContentView contentView,
            BaseManualResultViewModel baseManualResultViewModel,
            string rightText,
            string leftText,
            string titleText)
        {
            contentView.BindingContext = baseManualResultViewModel;
            
            // Each step replaces this reference, so only the most recently pushed page is
            // remembered.
            currentModalView = new ModalManualResultPage(contentView, titleText);
            if (manualResultSteps == ManualResultSteps.ManualResult)
            {
                currentModalView.RightCommand = baseManualResultViewModel.NextCommand;
                currentModalView.RightText =rightText;
                if (Device.RuntimePlatform == Device.iOS) {
                    currentModalView.LeftCommand = baseManualResultViewModel.CancelCommand;
                    currentModalView.LeftText = leftText;
                }
            }
            else
            {
                if(Device.RuntimePlatform == Device.iOS) {
                    currentModalView.LeftCommand = baseManualResultViewModel.CancelCommand;
                    currentModalView.LeftButtonImage = (FileImageSource) LEFT_BUTTON_IMAGE;
                }
            }

            if (Device.RuntimePlatform == Device.Android) {
                currentModalView.LeftAndroidCommand = baseManualResultViewModel.CancelCommand;
                currentModalView.LeftAndroidImage = LEFT_ANDROID_IMAGE;
            }

            // Because the method is async void, callers cannot await the push or observe its
            // exceptions.
            await PushAsync(currentModalView, true);
        }
    }
}
