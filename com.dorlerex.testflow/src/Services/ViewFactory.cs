/*
 * Builds Xamarin.Forms views and gives each one its view model. The constructor binds every view
 * type in the container and fills two kinds of map: view type to view model type, and each Page,
 * PopupPage or ModalPage value to its view type. A Resolve call turns a navigation value or type
 * parameter into a view type. It gets an instance from Kernel, then gets the mapped view model
 * from Kernel and sets it as the BindingContext. The JobStatus popup is the exception and is bound
 * to the current job status instead.
 */
using System;
using System.Collections.Generic;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNGMobile.App.Views;
using Ralsanex.TestFlowNGMobile.App.Views.Comments;
using Ralsanex.TestFlowNGMobile.App.Views.Common;
using Ralsanex.TestFlowNGMobile.App.Views.Jobs;
using Ninject;
using Xamarin.Forms;
using Page = Ralsanex.TestFlowNG.ViewModels.ApplicationStates.Page;
using PopupPage = Ralsanex.TestFlowNG.ViewModels.ApplicationStates.PopupPage;
using ModalPage = Ralsanex.TestFlowNG.ViewModels.ApplicationStates.ModalPage;

namespace Ralsanex.TestFlowNGMobile.App.Services
{
    public class ViewFactory : Factory
    {
        /// <summary>
        /// Keyed by view type, and each Register call overwrites any earlier entry, so the last
        /// mapping wins. Several views can share one view model type, as JobsListPage and
        /// EditJobPage do with JobsViewModel.
        /// </summary>
        private readonly IDictionary<Type, Type> _viewsViewModelsMap;
        /// <summary>
        /// One dictionary per enum, so the Resolve and IsSamePageType overloads can pick by
        /// argument type. A value missing here makes those methods throw KeyNotFoundException
        /// before the container is used.
        /// </summary>
        private readonly Dictionary<Page, Type> _pagesMapping;
        private readonly Dictionary<PopupPage, Type> _popupPagesMapping;
        private readonly Dictionary<ModalPage, Type> _modalPagesMapping;
        public ViewFactory(IIoc ioc)
            : base(ioc)
        {
            // The maps are created before the Register methods run, since those methods write into
            // them.
            _viewsViewModelsMap = new Dictionary<Type, Type>();

            _pagesMapping = new Dictionary<Page, Type>();
            _popupPagesMapping = new Dictionary<PopupPage, Type>();
            _modalPagesMapping = new Dictionary<ModalPage, Type>();

            RegisterPages(ioc);
            RegisterPopups(ioc);
            RegisterModals(ioc);
        }

        #region Pages

        private void RegisterPages(IIoc ioc)
        {
            // Only the two extension pages are bound with BindToSelfAsSingleton, and every other
            // view here uses BindToSelf.
            ioc.BindToSelfAsSingleton<ToolExtensionPage>();
            Register<ToolExtensionPage, TestFlowNG.ViewModels.Extensions.ToolExtensionViewModel>(Page.OffJobExtension);

            ioc.BindToSelfAsSingleton<TestExtensionPage>();
            Register<TestExtensionPage, TestFlowNG.ViewModels.Extensions.TestExtensionViewModel>(Page.InJobExtension);

            ioc.BindToSelf<Views.Jobs.JobsListPage>();
            Register<Views.Jobs.JobsListPage, TestFlowNG.ViewModels.Jobs.JobsViewModel>(Page.JobList);

            // TestLineView, TestLineViewCell, TestItemView and TestListHeaderView are bound but
            // never passed to Register. They have no view model entry, so resolving them through
            // this factory throws KeyNotFoundException.
            ioc.BindToSelf<TestListPage>();
            ioc.BindToSelf<TestLineView>();
            ioc.BindToSelf<TestLineViewCell>();
            ioc.BindToSelf<TestItemView>();
            ioc.BindToSelf<TestListHeaderView>();
            Register<TestListPage, TestFlowNG.ViewModels.Tests.TestListViewModel>(Page.IdentifierSummary);

            ioc.BindToSelf<SupportPage>();
            Register<SupportPage, TestFlowNG.ViewModels.Support.SupportViewModel>(Page.Support);

            ioc.BindToSelf<DorlerexWebPage>();
            Register<DorlerexWebPage, TestFlowNG.ViewModels.Support.DorlerexWebPageViewModel>(Page.DorlerexWeb);

            ioc.BindToSelf<SoftwareLicenseAgreementPage>();
            Register<SoftwareLicenseAgreementPage, TestFlowNG.ViewModels.Support.SoftwareLicenseAgreementViewModel>(Page.SoftwareAgreement);

            ioc.BindToSelf<OpenSoftwareLicenseAgreemenPage>();
            Register<OpenSoftwareLicenseAgreemenPage, TestFlowNG.ViewModels.Support.OpenSourceLicenseAgreementViewModel>(Page.OpenSoftware);

            ioc.BindToSelf<PrivacyPage>();
            Register<PrivacyPage, TestFlowNG.ViewModels.Support.PrivacyViewModel>(Page.Privacy);

            ioc.BindToSelf<TechSupportPage>();
            Register<TechSupportPage, TestFlowNG.ViewModels.Support.TechnicalSupportViewModel>(Page.TechSupport);

            // SideMenu and TechSupportWebpage get a view model mapping but no Page value, so in
            // this class only Resolve<TView>() can build them.
            ioc.BindToSelf<SideMenu>();
            Register<SideMenu, TestFlowNG.ViewModels.SideMenuViewModel>();

            ioc.BindToSelf<TechSupportWebpage>();
            Register<TechSupportWebpage, TestFlowNG.ViewModels.Support.InternationalTechSupportViewModel>();

            ioc.BindToSelf<SettingsPage>();
            Register<SettingsPage, TestFlowNG.ViewModels.Settings.SettingsViewModel>(Page.Settings);

            ioc.BindToSelf<DistanceUnitSettingPage>();
            Register<DistanceUnitSettingPage, TestFlowNG.ViewModels.Settings.DistanceUnitViewModel>(Page.DistanceUnit);
        }

        #endregion

        #region Popups
        private void RegisterPopups(IIoc ioc)
        {
            ioc.BindToSelf<DuplicateJobPopup>();
            RegisterPopup<DuplicateJobPopup, TestFlowNG.ViewModels.Jobs.DuplicateJobViewModel>(PopupPage.DuplicateJob);

            ioc.BindToSelf<ServerConfigPopupPage>();
            RegisterPopup<ServerConfigPopupPage, TestFlowNG.ViewModels.ServerConfigViewModel>(PopupPage.ServerConfig);

            // The JobStatusViewModel entry is not used by Resolve(PopupPage.JobStatus), which
            // binds this popup to the current job status instead.
            ioc.BindToSelf<IdentifierCountPopup>();
            RegisterPopup<IdentifierCountPopup, TestFlowNG.ViewModels.Jobs.JobStatusViewModel>(PopupPage.JobStatus);

            ioc.BindToSelf<SelfAssignJobPopupPage>();
            RegisterPopup<SelfAssignJobPopupPage, TestFlowNG.ViewModels.Jobs.SelfAssignJobViewModel>(PopupPage.SelfAssignJob);

            ioc.BindToSelf<AssignVerdictPopupPage>();
            RegisterPopup<AssignVerdictPopupPage, TestFlowNG.ViewModels.Tests.AssignVerdictViewModel>(PopupPage.AssignVerdict);
        }
        #endregion

        #region Modals

        private void RegisterModals(IIoc ioc)
        {
            // LoginView and MultipleAccountView are only bound, as are ForgotPasswordPage,
            // JobPropertiesPage, BaseJobTestCreationView and BaseReportCreationView below.
            ioc.BindToSelf<LoginPage>();
            ioc.BindToSelf<LoginView>();
            ioc.BindToSelf<MultipleAccountView>();
            RegisterModal<LoginPage, TestFlowNG.ViewModels.Login.LoginPageViewModel>(ModalPage.Login);

            ioc.BindToSelf<ForgotPasswordPage>();
            ioc.BindToSelf<ForgotPasswordModalPage>();
            RegisterModal<ForgotPasswordModalPage, TestFlowNG.ViewModels.Login.ForgotPasswordViewModel>(ModalPage.ForgotPassword);

            ioc.BindToSelf<EditJobPage>();
            // EditJobPage shares JobsViewModel with JobsListPage, and each resolve asks the
            // container for that view model separately.
            RegisterModal<EditJobPage, TestFlowNG.ViewModels.Jobs.JobsViewModel>(ModalPage.JobEdition);

            ioc.BindToSelf<JobPropertiesPage>();
            ioc.BindToSelf<JobPropertiesModalPage>();
            RegisterModal<JobPropertiesModalPage, TestFlowNG.ViewModels.Jobs.JobPropertiesViewModel>(ModalPage.JobProperties);

            ioc.BindToSelf<JobCommentsPage>();
            RegisterModal<JobCommentsPage, TestFlowNG.ViewModels.Comments.JobCommentsViewModel>(ModalPage.JobComments);

            ioc.BindToSelf<TestCommentsPage>();
            RegisterModal<TestCommentsPage, TestFlowNG.ViewModels.Comments.TestCommentsViewModel>(ModalPage.TestComments);

            ioc.BindToSelf<Views.Create.BaseJobTestCreationView>();
            ioc.BindToSelf<Views.Create.BaseJobTestCreationModalPage>();
            RegisterCreateJobModal<Views.Create.BaseJobTestCreationModalPage, TestFlowNG.ViewModels.Create.BaseJobTestCreationViewModel>(ModalPage.BaseJobTestCreation);

            ioc.BindToSelf<Views.Create.JobCreationPage>();
            // JobCreationPage and the other Create and Report views registered without a ModalPage
            // value can be built only through Resolve<TView>(), not Resolve(ModalPage).
            Register<Views.Create.JobCreationPage, TestFlowNG.ViewModels.Create.JobCreationViewModel>();

            ioc.BindToSelf<Views.Create.TestLinkPage>();
            Register<Views.Create.TestLinkPage, TestFlowNG.ViewModels.Create.TestLinkViewModel>();

            ioc.BindToSelf<Views.Create.TemplateSelectionPage>();
            Register<Views.Create.TemplateSelectionPage, TestFlowNG.ViewModels.Create.TemplateListViewModel>();

            ioc.BindToSelf<PredefinedValuePage>();
            RegisterModal<PredefinedValuePage, TestFlowNG.ViewModels.JobPropertiesPredefinedViewModel>(ModalPage.PredefinedValue);

            ioc.BindToSelf<Views.Create.AddIdentifierPage>();
            Register<Views.Create.AddIdentifierPage, TestFlowNG.ViewModels.Create.AddIdentifierViewModel>();

            ioc.BindToSelf<Views.Create.EditIdentifierPage>();
            Register<Views.Create.EditIdentifierPage, TestFlowNG.ViewModels.Create.EditIdentifierViewModel>();

            ioc.BindToSelf<Views.Create.TestIdentifierPage>();
            Register<Views.Create.TestIdentifierPage, TestFlowNG.ViewModels.Create.TestIdentifierViewModel>();

            ioc.BindToSelf<Views.Create.PredefinedListViewPage>();
            Register<Views.Create.PredefinedListViewPage, TestFlowNG.ViewModels.Create.PredefinedListViewModel>();
            
            ioc.BindToSelf<Views.Attachments.JobAttachmentsPage>();
            RegisterModal<Views.Attachments.JobAttachmentsPage, TestFlowNG.ViewModels.Attachments.JobAttachmentsViewModel>(ModalPage.JobAttachments);
            
            ioc.BindToSelf<Views.Attachments.TestAttachmentsPage>();
            RegisterModal<Views.Attachments.TestAttachmentsPage, TestFlowNG.ViewModels.Attachments.TestAttachmentsViewModel>(ModalPage.TestAttachments);

            ioc.BindToSelf<Views.Reports.BaseReportCreationView>();
            ioc.BindToSelf<Views.Reports.BaseReportGenerationModalPage>();
            RegisterReportGenerationModal<Views.Reports.BaseReportGenerationModalPage, TestFlowNG.ViewModels.Reports.BaseReportGenerationViewModel>(ModalPage.BaseReportGeneration);

            ioc.BindToSelf<Views.Reports.ReportTemplateSelectionView>();
            Register<Views.Reports.ReportTemplateSelectionView, TestFlowNG.ViewModels.Reports.ReportTemplateSelectionViewModel>();

            ioc.BindToSelf<Views.ReportGenerationView>();
            Register<Views.ReportGenerationView, TestFlowNG.ViewModels.Reports.ReportGenerationViewModel>();
        }

        /// <summary>
        /// Fills both maps for a page. Indexer assignment means that registering a Page value again
        /// replaces its view type instead of throwing.
        /// </summary>
        private void Register<TView, TViewModel>(Page page)
            where TView : Xamarin.Forms.Page
            where TViewModel : class
        {
            Register<TView, TViewModel>();
            _pagesMapping[page] = typeof(TView);
        }

        private void RegisterPopup<TView, TViewModel>(PopupPage popup)
            where TView : Rg.Plugins.Popup.Pages.PopupPage
            where TViewModel : class
        {
            Register<TView, TViewModel>();
            _popupPagesMapping[popup] = typeof(TView);
        }

        private void RegisterModal<TView, TViewModel>(ModalPage modal)
            where TView : Views.Common.ModalPageBase
            where TViewModel : class
        {
            Register<TView, TViewModel>();
            _modalPagesMapping[modal] = typeof(TView);
        }

        /// <summary>
        /// RegisterModal, RegisterCreateJobModal and RegisterReportGenerationModal fill the same
        /// modal map and differ only in the base type they demand of TView.
        /// </summary>
        private void RegisterCreateJobModal<TView, TViewModel>(ModalPage modal)
            where TView : Views.Create.ModalJobCreationBasePage
            where TViewModel : class
        {
            Register<TView, TViewModel>();
            _modalPagesMapping[modal] = typeof(TView);
        }

        private void RegisterReportGenerationModal<TView, TViewModel>(ModalPage modal)
            where TView : Views.Reports.ModalReportGenerationBasePage
            where TViewModel : class
        {
            Register<TView, TViewModel>();
            _modalPagesMapping[modal] = typeof(TView);
        }
        /// <summary>
        /// TView is unconstrained here. ResolvePrivate later looks this entry up by the view's
        /// runtime type.
        /// </summary>
        private void Register<TView, TViewModel>()
            where TViewModel : class
        {
            _viewsViewModelsMap[typeof(TView)] = typeof(TViewModel);
        }

        #endregion
        /// <summary>
        /// Builds a view from its type parameter. For example, Resolve&lt;SideMenu&gt;() gets a
        /// SideMenu from Kernel and binds a SideMenuViewModel to it.
        /// </summary>
        public TView Resolve<TView>()
            where TView : VisualElement
        {
            return Resolve<TView>(typeof (TView));
        }

        private TView Resolve<TView>(Type viewType) where TView : VisualElement
        {
            // The cast throws InvalidCastException if the container returns something that is not
            // a TView.
            TView view = (TView) Kernel.Get(viewType);
            return ResolvePrivate(view);
        }

        /// <summary>
        /// Page and modal results are cast to Xamarin.Forms.Page, so each view type registered for
        /// them must derive from it.
        /// </summary>
        public Xamarin.Forms.Page Resolve(Page page)
        {
            return Resolve<Xamarin.Forms.Page>(_pagesMapping[page]);
        }

        public Rg.Plugins.Popup.Pages.PopupPage Resolve(PopupPage page)
        {
            // JobStatus skips the view model map, and every other popup uses the usual lookup.
            if(page == PopupPage.JobStatus)
                return ResolveJobStatus();

            return Resolve<Rg.Plugins.Popup.Pages.PopupPage>(_popupPagesMapping[page]);
        }

        public Xamarin.Forms.Page Resolve(ModalPage page)
        {
            return Resolve<Xamarin.Forms.Page>(_modalPagesMapping[page]);
        }

        private TView ResolvePrivate<TView>(TView view) where TView : VisualElement
        {
            try
            {
                // The lookup uses the exact runtime type, so a container binding that returns a
                // subclass needs its own mapping entry.
                Type viewType = view.GetType();
                Type viewModelType = _viewsViewModelsMap[viewType];
                // A view model is requested from Kernel on each resolve, and whether it is shared
                // depends on how its type is bound.
                object viewModel = Kernel.Get(viewModelType);
                view.BindingContext = viewModel;
                return view;
            }
            catch (Exception e)
            {
                // A missing mapping or a failed view model creation is printed to the console,
                // then rethrown with its stack trace intact.
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Exact type match: a page whose class derives from the registered view gives false, and
        /// an unregistered Page value throws KeyNotFoundException.
        /// </summary>
        public bool IsSamePageType(Page page, Xamarin.Forms.Page xamPage)
        {
            return _pagesMapping[page] == xamPage.GetType();
        }


        public bool IsSamePageType(ModalPage page, Xamarin.Forms.Page xamPage)
        {
            return _modalPagesMapping[page] == xamPage.GetType();
        }

        #region Helpers

        /// <summary>
        /// The popup comes straight from Kernel without ResolvePrivate, so it gets no view model
        /// from the map.
        /// </summary>
        private Rg.Plugins.Popup.Pages.PopupPage ResolveJobStatus()
        {
            var popup = (Rg.Plugins.Popup.Pages.PopupPage)Kernel.Get(_popupPagesMapping[PopupPage.JobStatus]);
            // The binding context is the CurrentJobStatus of the ApplicationStates instance
            // obtained through Get.
            var states = Get<TestFlowNG.ViewModels.ApplicationStates>();
            var jobStatus = states.CurrentJobStatus;
            popup.BindingContext = jobStatus;
            return popup;
        }

        #endregion
    }
}
