/*
 * Maps application states to what the test flow displays. GetView keeps a single ContentViewBase
 * container, built on the first call, and afterwards only swaps its main view. GetPage maps modal
 * states to pages and returns null for states it does not handle. The constructor gives the shared
 * user-message logic view a title, and CheckIfOverwriteMessage asks that same view about the
 * current message.
 */
using Alnerix.Plugin.Mobile.TestFlow;
using FipApp.States;
using FipMobile.UiNew.Pages;
using Ralsanex.Fip.ViewModels.ViewModels;
using Xamarin.Forms;

namespace Alnerix.Plugin.Mobile.TestFlow
{
    class TestFlowViewAdapater
    {
        private readonly ViewFactory _viewFactory;
        private readonly ViewModelFactory _viewModelFactory;
        public ContentViewBase CurrentView { get; private set; }

        public TestFlowViewAdapater(ViewFactory viewFactory, ViewModelFactory viewModelFactory)
        {
            _viewFactory = viewFactory;
            _viewModelFactory = viewModelFactory;

            // The message view is initialized once, when the adapter is created, before any view
            // is requested.
            _viewFactory.GetLogicView<UserMessageView>().Initialize("Test Flow - FIP");
        }

        public View GetView(ApplicationState applicationState)
        {
            View view = null;
            switch (applicationState)
            {
                case ApplicationState.Disconnected:
                    view = _viewFactory.GetView<DisconnectedView>();
                    break;

                case ApplicationState.ConnectionInProgress:
                    view = _viewFactory.GetView<ConnectionInProgressView>();
                    break;

                case ApplicationState.LiveVideo:
                    view = _viewFactory.GetView<ProbeView>();
                    break;

                // All three in-progress states share one view, so moving between them does not
                // change the main content.
                case ApplicationState.CaptureInProgress:
                case ApplicationState.AnalysisInProgress:
                case ApplicationState.SaveInProgress:
                    view = _viewFactory.GetView<CaptureInProgressView>();
                    break;

                case ApplicationState.Capture:
                case ApplicationState.Measure:
                    view = _viewFactory.GetView<MeasureView>();
                    break;

                // An unlisted state keeps the current content; if no container exists yet, the
                // container starts without main content.
                default:
                    view = CurrentView?.Content;
                    break;
            }

            // The first call adds navigation and info content before the main view, so
            // SetMainContent can reactivate the info container's InfoView when the main view is
            // activable.
            if (CurrentView == null)
            {
                CurrentView = _viewFactory.GetView<ContentViewBase>();
                var infoView = _viewFactory.GetView<TestInfoViewContainer>();
                CurrentView.SetNavigationButtons(_viewFactory.GetView<NavigationLayout>());
                CurrentView.SetInfoContent(infoView);
                CurrentView.SetMainContent(view);
                // The returned toolbar view model is not kept here.
                _viewModelFactory.GetViewModel<ToolbarViewModel>();
            }
            else if (CurrentView.Content != view)
                CurrentView.SetMainContent(view);

            // Repeated calls with the same state cost little, because SetMainContent returns early
            // when the slot already holds that view.
            return CurrentView;
        }

        public Page GetPage(ModalState modalState)
        {
            if (modalState == ModalState.Identification)
                return _viewFactory.GetPage<FipMobile.Ui.Pages.ModalIdentificationPage>();

            if (modalState == ModalState.TestConfig)
                return _viewFactory.GetPage<FipMobile.Ui.Pages.TestConfigurationsPage>();

            if (modalState == ModalState.Result)
                return _viewFactory.GetPage<FipMobile.Ui.Pages.ResultPage>();

            if (modalState == ModalState.TestFlowUserPrefs)
                return _viewFactory.GetPage<TestFlowModalUserPreferencesPage>();

            // None and any modal state not listed above yield null.
            return null;
        }

        public bool CheckIfOverwriteMessage()
        {
            return _viewFactory.GetLogicView<UserMessageView>().IsOverwriteMsg();
        }
    }
}
