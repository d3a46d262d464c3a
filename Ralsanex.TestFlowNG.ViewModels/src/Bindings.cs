/*
 * Registers the view-model layer's services, view models, commands and models with an IoC
 * container in one pass. Bind takes the container and an Overrides object. The first three
 * registrations read the application instance, the dialog service type and the platform registry
 * type from Overrides, so a host must fill Overrides through its setters before calling Bind.
 * Every later registration binds a concrete type to itself, or one interface to its
 * implementation, through either an AsSingleton method or a plain one. That choice is the only
 * difference between otherwise alike lines, so switching it changes whether consumers share an
 * instance.
 */
using System;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowMobile.SDK;
using Ralsanex.TestFlowNG.ViewModels.Attachments;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Comments;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNG.ViewModels.Create;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNG.ViewModels.Extensions;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNG.ViewModels.Login;
using Ralsanex.TestFlowNG.ViewModels.Permissions;
using Ralsanex.TestFlowNG.ViewModels.Reports;
using Ralsanex.TestFlowNG.ViewModels.Services;
using Ralsanex.TestFlowNG.ViewModels.Settings;
using Ralsanex.TestFlowNG.ViewModels.Support;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Ralsanex.TestFlowNGMobile.App.Services;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlowNG.ViewModels
{
	public static class Bindings
	{
		/// <summary>
		/// Overrides is read here, at call time, so values set on it after Bind returns are not
		/// seen by this container.
		/// </summary>
		public static void Bind(IIoc ioc, Overrides overrides)
		{
			// The application is registered as a ready instance rather than a type, so the host
			// creates it and the container hands out that same object.
			ioc.BindToInstanceAsSingleton<IApplication>(overrides.Application);
			// The concrete dialog class is whatever the host passed to SetDialogService, and
			// consumers ask for the base type TestFlowDialogService.
			ioc.BindTypeAsSingleton<TestFlowDialogService>(overrides.DialogService);
			// Same pattern as the dialog service: the interface is bound to the type the host
			// chose through SetPlatformRegistry.
			ioc.BindTypeAsSingleton<IPlatformRegistry>(overrides.PlatformRegistry);
			// Apart from the overrides, this is the only interface-to-implementation binding;
			// consumers of IUserAuthentication receive UserAuthenticationProxy.
			ioc.BindAsSingleton<IUserAuthentication, UserAuthenticationProxy>();
			ioc.BindToSelfAsSingleton<ServiceFactory>();
			ioc.BindToSelfAsSingleton<LocalCultureInfoService>();
			ioc.BindToSelfAsSingleton<ServerConfigurationService>();
			ioc.BindToSelfAsSingleton<LoginService>();
			// ReportService and TFSApiService use plain binding, unlike the singleton services
			// around them.
			ioc.BindToSelf<ReportService>();
			ioc.BindToSelf<TFSApiService>();
			ioc.BindToSelfAsSingleton<ApplicationStates>();
			ioc.BindToSelfAsSingleton<ViewModelFactory>();

			//Permission Observers
			ioc.BindToSelfAsSingleton<PermissionFileAccessObserver>();
			ioc.BindToSelfAsSingleton<PermissionPhotosObserver>();
			ioc.BindToSelfAsSingleton<PermissionCameraObserver>();

			ioc.BindToSelf<SideMenuViewModel>();

			ioc.BindToSelfAsSingleton<NotLoggedInViewModel>();

			ioc.BindToSelf<LoginPageViewModel>();

			ioc.BindToSelfAsSingleton<TestExtensionViewModel>();

			ioc.BindToSelf<ToolExtensionViewModel>();

			ioc.BindToSelfAsSingleton<SynchronizationStatusViewModel>();

			ioc.BindToSelfAsSingleton<ResultFileUploadProgressViewModel>();

			//JobList Page
			ioc.BindToSelfAsSingleton<JobsCountViewModel>();
			ioc.BindToSelfAsSingleton<JobsViewModel>();
			ioc.BindToSelfAsSingleton<JobsApplicationStateObserver>();
			
			// Single job view models use plain binding, while the job list, its count and its
			// state observer above are singletons.
			ioc.BindToSelf<JobViewModel>();

			//Test List Page
			ioc.BindToSelf<TestListViewModel>();

			// JobPropertiesPredefinedUserControl
			ioc.BindToSelf<JobPropertiesPredefinedViewModel>();

			//Support Page
			ioc.BindToSelf<OpenSourceLicenseAgreementViewModel>();

			//Commands
			ioc.BindToSelfAsSingleton<PopPageCommand>();
			ioc.BindToSelfAsSingleton<PopPopupPageCommand>();
			ioc.BindToSelfAsSingleton<CloseSelfAssignCommand>();

			//Support Page
			ioc.BindToSelf<PrivacyViewModel>();
			ioc.BindToSelf<DorlerexWebPageViewModel>();
			ioc.BindToSelf<TechnicalSupportViewModel>();

			//Support Page Commands
			ioc.BindToSelf<PhoneCallCommand>();
			ioc.BindToSelf<WriteEmailCommand>();
			ioc.BindToSelf<OpenWebPage>();


			ioc.BindToSelfAsSingleton<DeleteIdentifierCommand>();
			ioc.BindToSelfAsSingleton<EditTestCommentCommand>();

			//Comments Page
			ioc.BindToSelfAsSingleton<TestCommentsViewModel>();

			ioc.BindToSelfAsSingleton<OpenMapCommand>();
			// CommandFactory is a singleton registered next to the commands it sits with; its own
			// dependencies are resolved from these same bindings.
			ioc.BindToSelfAsSingleton<CommandFactory>();

			ioc.BindToSelfAsSingleton<GoToNextTestCommand>();
			ioc.BindToSelfAsSingleton<GoToPreviousTestCommand>();

			ioc.BindToSelf<JobCommentsViewModel>();

			ioc.BindToSelf<DuplicateJobViewModel>();

			ioc.BindToSelf<AttachmentFileViewModel>();
			ioc.BindToSelf<JobAttachmentsViewModel>();
			ioc.BindToSelfAsSingleton<TestAttachmentsViewModel>();

			ioc.BindToSelfAsSingleton<DeleteTestAttachmentCommand>();
			ioc.BindToSelfAsSingleton<CloseJobAttachmentsCommand>();
			ioc.BindToSelfAsSingleton<CloseTestAttachmentsCommand>();
			ioc.BindToSelfAsSingleton<DeleteJobAttachmentCommand>();
			ioc.BindToSelfAsSingleton<CloseModalPageCommand>();

			ioc.BindToSelfAsSingleton<CloseJobPropertiesCommand>();
			ioc.BindToSelfAsSingleton<CloseJobCommentCommand>();
			ioc.BindToSelfAsSingleton<CloseTestCommentCommand>();

			ioc.BindToSelfAsSingleton<OpenEditJobCommand>();
			ioc.BindToSelfAsSingleton<CheckJobAndEditCommand>();
			ioc.BindToSelf<CheckJobCommand>();
			ioc.BindToSelf<PushPageCommand>();
			ioc.BindToSelf<DisplayStatusPopupCommand>();

			ioc.BindToSelf<OpenToolExtensionCommand>();

			ioc.BindToSelfAsSingleton<ChangeGenericTaskVerdictCommand>();
			ioc.BindToSelfAsSingleton<OpenInJobTestExtensionCommand>();


			// Each assignment, duplication and self-assign command is its own singleton, and
			// list-origin variants such as the FromJobList ones need separate lines.
			ioc.BindToSelfAsSingleton<ValidateJobAssignmentCommand>();
			ioc.BindToSelfAsSingleton<ValidateJobAssignmentFromJobListCommand>();
			ioc.BindToSelfAsSingleton<ConfirmSelfAssignCommand>();
			ioc.BindToSelfAsSingleton<DuplicateJobCommand>();
			ioc.BindToSelfAsSingleton<DuplicateJobCommandFromJobList>();
			ioc.BindToSelfAsSingleton<CloseDuplicateJobCommand>();

			ioc.BindToSelf<CancelLoginCommand>();
			ioc.BindToSelf<SignoutCommand>();
			ioc.BindToSelf<LoginCommand>();

			ioc.BindToSelf<InternationalTechSupportViewModel>();
			ioc.BindToSelf<SoftwareLicenseAgreementViewModel>();

			ioc.BindToSelfAsSingleton<SettingsViewModel>();

			ioc.BindToSelf<ReportGenerationViewModel>();

			ioc.BindToSelfAsSingleton<ReportTemplateSelectionViewModel>();

			ioc.BindToSelf<DistanceUnitViewModel>();

			// JobPropertiesPredefinedViewModel's constructor takes a JobPropertiesViewModel and
			// reads its selected property, so this binding must stay resolvable for that page.
			ioc.BindToSelf<JobPropertiesViewModel>();

			// Job-level commands come in per-origin variants (plain, FromJobList, FromTestList),
			// and each variant is a separate registration, so a new origin needs its own line.
			ioc.BindToSelfAsSingleton<OpenJobsCommand>();
			ioc.BindToSelfAsSingleton<DeleteJobCommand>();
			ioc.BindToSelfAsSingleton<DeleteJobCommandFromJobList>();
			ioc.BindToSelfAsSingleton<EditJobPropertiesCommand>();
			ioc.BindToSelfAsSingleton<EditJobPropertiesCommandFromJobList>();
			ioc.BindToSelfAsSingleton<EditJobCommentCommand>();
			ioc.BindToSelfAsSingleton<EditJobCommentFromJobListCommand>();
			ioc.BindToSelfAsSingleton<EditJobCommentFromTestListCommand>();
			ioc.BindToSelfAsSingleton<ViewJobAttachmentCommand>();
			ioc.BindToSelfAsSingleton<ViewJobAttachmentFromJobListCommand>();
			ioc.BindToSelfAsSingleton<ViewJobAttachmentFromTestListCommand>();
			ioc.BindToSelfAsSingleton<ViewTestAttachmentCommand>();
			ioc.BindToSelfAsSingleton<MoreTestOptionsCommand>();
			ioc.BindToSelfAsSingleton<EditJobPageToolbarItemCommand>();

			// The report-generation and job-completion commands, in all three origin variants, use
			// plain binding, unlike the singleton edit and view commands above.
			ioc.BindToSelf<GenerateReportCommand>();
			ioc.BindToSelf<GenerateReportFromJobListCommand>();
			ioc.BindToSelf<GenerateReportFromTestListCommand>();
			ioc.BindToSelf<CompleteJobCommand>();
			ioc.BindToSelf<CompleteJobFromJobListCommand>();
			ioc.BindToSelf<CompleteJobFromTestListCommand>();

			ioc.BindToSelf<MoreTestToolbarItemCommand>();

			//ServerConfigPage
			ioc.BindToSelf<ServerConfigViewModel>();
			ioc.BindToSelfAsSingleton<SelfAssignJobViewModel>();
			ioc.BindToSelfAsSingleton<AssignVerdictViewModel>();

			//registry
			ioc.BindToSelfAsSingleton<LoginRegistry>();

			ioc.BindToSelf<SupportViewModel>();

			// The creation base view model, JobCreationService and TestCreationModel are
			// singletons, while most creation view models registered below use plain binding.
			ioc.BindToSelfAsSingleton<BaseJobTestCreationViewModel>();
			ioc.BindToSelfAsSingleton<JobCreationService>();
			ioc.BindToSelfAsSingleton<TestCreationModel>();

			ioc.BindToSelf<TemplateListViewModel>();

			ioc.BindToSelfAsSingleton<TestCreationService>();

			ioc.BindToSelfAsSingleton<CreateJobCommand>();

			ioc.BindToSelfAsSingleton<JobPropertiesModel>();

			ioc.BindToSelfAsSingleton<EditJobPropertiesModel>();

			ioc.BindToSelf<TestLinkViewModel>();

			ioc.BindToSelf<TestTypeViewModel>();
			ioc.BindToSelf<JobCreationViewModel>();
			ioc.BindToSelf<IdentifierTypeViewModel>();
			ioc.BindToSelf<TestIdentifierViewModel>();
			ioc.BindToSelf<PredefinedListViewModel>();
			ioc.BindToSelf<AddIdentifierViewModel>();
			ioc.BindToSelf<EditIdentifierViewModel>();
			ioc.BindToSelf<ForgotPasswordViewModel>();

			ioc.BindToSelfAsSingleton<AddEditIdentifierCommand>();
			ioc.BindToSelfAsSingleton<RemoveIdentifierCommand>();
			ioc.BindToSelfAsSingleton<AddTestCommand>();
			ioc.BindToSelfAsSingleton<CreateTestCommand>();
			ioc.BindToSelfAsSingleton<CancelCreateTestCommand>();

			ioc.BindToSelfAsSingleton<CloseEditJobCommand>();

			// The base report view model is a singleton even though ReportGenerationViewModel
			// itself uses plain binding.
			ioc.BindToSelfAsSingleton<BaseReportGenerationViewModel>();
		}

		/// <summary>
		/// Holds the host-specific choices that Bind reads; each property can only be set through
		/// its matching generic setter.
		/// </summary>
		public class Overrides
		{
			/// <summary>
			/// Stays null until SetDialogService is called.
			/// </summary>
			public Type DialogService { get; private set; }
			/// <summary>
			/// Stays null until SetPlatformRegistry is called.
			/// </summary>
			public Type PlatformRegistry { get; private set; }
			public IApplication Application { get; private set; }

			/// <summary>
			/// The generic constraint is checked at compile time, so only TestFlowDialogService or
			/// a type derived from it can be stored.
			/// </summary>
			public void SetDialogService<T>() where T : TestFlowDialogService
			{
				DialogService = typeof(T);
			}

			/// <summary>
			/// The constraint lets only IPlatformRegistry implementers be stored.
			/// </summary>
			public void SetPlatformRegistry<T>() where T : IPlatformRegistry
			{
				PlatformRegistry = typeof(T);
			}

			/// <summary>
			/// Stores the object itself, not its type; T only constrains the argument, and the
			/// property is typed as IApplication.
			/// </summary>
			public void SetApplication<T>(T application) where T : IApplication
			{
				Application = application;
			}
		}
	}
}
