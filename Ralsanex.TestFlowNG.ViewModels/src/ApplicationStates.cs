/*
 * Holds the app's navigation state: a stack of regular pages, a stack of modal pages, a single
 * popup slot, and several flags that raise change notifications through ChangeProperty.
 * SelectedPage and SelectedModalPage are computed from the tops of the two lists, so each push,
 * pop or reset raises their notifications by hand. The page stack gets JobList in the constructor,
 * and no method shown leaves it empty. Choosing a new tool command resets the stack to an
 * OffJobExtension root, while choosing the current command again only bumps PushToolRequest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNG.ViewModels.Settings;
using Ralsanex.TestFlowNG.ViewModels.Tests;

namespace Ralsanex.TestFlowNG.ViewModels
{
    public class ApplicationStates : NotifierObject
    {

        /// <summary>
        /// SelectedModalPage and PopModalPage return None when the modal stack is empty.
        /// </summary>
        public enum ModalPage
        {
            None,
            Login,
            JobEdition,
            JobProperties,
            JobComments,
            TestComments,
            BaseReportGeneration,
            BaseJobTestCreation,
            JobAttachments,
            TestAttachments,
            ForgotPassword,
            PredefinedValue
        }

        public enum Page
        {
            None,
            JobList,
            OffJobExtension,
            InJobExtension,
            IdentifierSummary,
            Settings,
            OpenSoftware,
            Privacy,
            SoftwareAgreement,
            Support,
            TechSupport,
            DorlerexWeb,
            DistanceUnit
        }

        public enum PopupPage
        {
            None,
            DuplicateJob,
            JobStatus,
            SelfAssignJob,
            AssignVerdict,
            ServerConfig
        }

        /// <summary>
        /// These names are passed to ChangeProperty and OnPropertyChanged, so they must match the
        /// property names listeners compare against; PropertyPopupPage is "CurrentPopupPage" to
        /// match the CurrentPopupPage property.
        /// </summary>
        public static readonly string PropertySelectedPage              = "SelectedPage";
        public static readonly string PropertySelectedModalPage         = "SelectedModalPage";
        public static readonly string PropertyCurrentTest				= "CurrentTest";
		public static readonly string PropertyCurrentToolCommand		= "CurrentToolCommand";
		public static readonly string PropertyResultFileDownloadInProgress ="ResultFileDownloadInProgress";
        public static readonly string PropertyAttachmentDownloadInProgress = "AttachmentDownloadInProgress";
        public static readonly string PropertyPopupPage                 = "CurrentPopupPage";
        public static readonly string PropertySleeping					= "Sleeping";
        public static readonly string PropertyPushToolRequest			= "PushToolRequest";
        public static readonly string PropertyLocationEnabled			= "LocationEnabled";
        public static readonly string PropertyExitFromOnJobExtension = "ExitFromOnJobExtension";
        public static readonly string PropertyExitFromOffJobExtension = "ExitFromOffJobExtension";

        /// <summary>
        /// The last entry is the visible page; SetRootPage always leaves one entry and PopPage
        /// keeps the root.
        /// </summary>
        private readonly List<Page>                     _activePages;
        /// <summary>
        /// Unlike the page stack this may be empty, which SelectedModalPage maps to None.
        /// </summary>
        private readonly List<ModalPage>                _modalPages;
        private          bool                           _resultFileDownloadInProgress;
        private          bool                           _attachmentDownloadInProgress;
        private          bool                           _sleeping;
        /// <summary>
        /// Incremented when the current tool command is requested again; listeners react to the
        /// change, not to the value.
        /// </summary>
        private          int                            _pushToolRequest;
        private          bool                           _locationEnabled;
        private          bool                           exitFromOnJobExtension;
        private          bool                           exitFromOffJobExtension;
        private          TestItemViewModel              _currentTest;
		private          OpenToolExtensionCommand       _currentToolCommand;
        private          PopupPage                      _popupPage;

        /// <summary>
        /// Only updated when a tool command with a non-empty extension name is assigned, so
        /// clearing the command keeps the previous name.
        /// </summary>
        public string CurrentExtensionName { get; set; }

        public bool AttachmentDownloadInProgress
        {
            get => _attachmentDownloadInProgress;

            set => this.ChangeProperty(PropertyAttachmentDownloadInProgress, value, ref _attachmentDownloadInProgress);
        }

        public bool ResultFileDownloadInProgress
        {
            get => _resultFileDownloadInProgress;

            set => this.ChangeProperty(PropertyResultFileDownloadInProgress, value, ref _resultFileDownloadInProgress);
        }

        public bool Sleeping
        {
            get => _sleeping;

            set => this.ChangeProperty(PropertySleeping, value, ref _sleeping);
        }

        public int PushToolRequest
        {
            get => _pushToolRequest;

            set => this.ChangeProperty(PropertyPushToolRequest, value, ref _pushToolRequest);
        }

        public bool LocationEnabled
        {
            get => _locationEnabled;

            set => this.ChangeProperty(PropertyLocationEnabled, value, ref _locationEnabled);
        }

        public TestItemViewModel CurrentTest
        {
            get
            {
                return _currentTest;
            }

            // Only PushInJobExtension assigns it.
            private set => this.ChangeProperty(PropertyCurrentTest, value, ref _currentTest);
		}

		public OpenToolExtensionCommand CurrentToolCommand
		{
			get
			{
				return _currentToolCommand;
			}

			private set
			{
                // The name is stored before the change notification, so listeners to
                // CurrentToolCommand already see the new name; a null command leaves it as it was.
                if(value!=null && value.Extension!=null && !string.IsNullOrEmpty(value.Extension.Name))
                {
                    this.CurrentExtensionName = value.Extension.Name;
                }
				this.ChangeProperty(PropertyCurrentToolCommand, value, ref _currentToolCommand);
			}
		}

        public PopupPage CurrentPopupPage 
        {
            get => _popupPage;

            set => this.ChangeProperty(PropertyPopupPage, value, ref _popupPage);
        }

        /// <summary>
        /// No backing field, so the push and pop methods raise PropertySelectedModalPage
        /// themselves.
        /// </summary>
        public ModalPage SelectedModalPage
        {
            get
            {
                if (_modalPages.Count == 0)
                {
                    return ModalPage.None;
                }

                return _modalPages.Last();
            }
        }

        /// <summary>
        /// Filled by PushJobStatus before the popup opens; it raises no notification of its own.
        /// </summary>
        public JobStatusViewModel CurrentJobStatus { get; private set; }

        public ApplicationStates() 
        {
            _activePages   = new List<Page>();
            _modalPages    = new List<ModalPage>();

            // Seeds the stack so SelectedPage, which calls Last(), has an entry from the start.
            SetRootPage(Page.JobList);
        }

        /// <summary>
        /// A copy, ordered from root to top; changing it does not touch the stack.
        /// </summary>
        public Page[] GetPages()
        {
            return _activePages.ToArray();
        }

        public int GetPageCount()
        {
            return _activePages.Count;
        }

        public int GetModalPageCount()
        {
            return _modalPages.Count;
        }

        public Page SelectedPage
        {
            get
            {
                // Last() throws on an empty list, so this relies on the stack never being empty.
                return _activePages.Last();
            }
        }

        public bool IsCurrentPage(Page page)
        {
            return SelectedPage == page;
        }

        /// <summary>
        /// The public overload also clears the tool command; the private one lets PushToolCommand
        /// keep the command it just assigned.
        /// </summary>
        public void SetRootPage(Page page)
        {
            SetRootPage(page, true);
        }

		private void SetRootPage(Page page, bool clearCurrentTool)
		{
			_activePages.Clear();

			_activePages.Add(page);

			if (clearCurrentTool)
			{
				CurrentToolCommand = null;
			}

			// Raised even when the same page was already the only root.
			OnPropertyChanged(PropertySelectedPage);
		}

        public void PushPage(Page page)
        {
            // Only a repeat of the top page is skipped: with [JobList, Settings, Support], pushing
            // Settings appends a second Settings.
            if (SelectedPage == page)
            {
                return;
            }

            _activePages.Add(page);

            OnPropertyChanged(PropertySelectedPage);
        }

        public void PushModalPage(ModalPage page) 
        {
            // Pushing None onto an empty modal stack is also a no-op, since SelectedModalPage
            // already reports None.
            if (SelectedModalPage == page)
            {
                return;
            }

            _modalPages.Add(page);

            OnPropertyChanged(PropertySelectedModalPage);
        }

        /// <summary>
        /// Popups are not stacked, so popping just empties the one slot.
        /// </summary>
        public void PopupPopPage()
        {
            CurrentPopupPage = PopupPage.None;
        }

        public Page PopPage()
        {
            // The root is never removed: with [JobList] this returns None and changes nothing.
            if (_activePages.Count <= 1)
            {
                return Page.None;
            }

            var page = SelectedPage;

            // The last entry is removed, even if the same page also sits
            // lower in the stack.
            _activePages.RemoveAt(_activePages.Count - 1);

            OnPropertyChanged(PropertySelectedPage);

            return page;
        }

        public ModalPage PopModalPage()
        {
            if (_modalPages.Count == 0)
            {
                return ModalPage.None;
            }

            var page = SelectedModalPage;

            // The last entry is removed. If the same modal is stacked twice,
            // the lower copy stays.
            _modalPages.RemoveAt(_modalPages.Count - 1);

            OnPropertyChanged(PropertySelectedModalPage);

            return page;
        }

        public void PushInJobExtension(TestItemViewModel test)
        {
            TaskRunner.Current.RunNotOnUiThread( () =>
            {
                // The test is set before the page is pushed, so listeners to SelectedPage can read
                // the test that goes with InJobExtension.
                CurrentTest = test;

                PushPage(Page.InJobExtension);
            });
        }

		public void PushToolCommand(OpenToolExtensionCommand toolCommand)
		{
			// A repeat request leaves the page stack alone and only bumps the counter. A new
			// command is assigned first, then the stack is reset with clearCurrentTool false so
			// that command is not wiped.
			if (CurrentToolCommand == toolCommand)
			{
				PushToolRequest++;
			}
			else
			{
				CurrentToolCommand = toolCommand;

				SetRootPage(Page.OffJobExtension, false);
			}
		}

        public void PushJobStatus(JobStatusViewModel statusViewModel)
        {
            // The status is stored before the popup is switched so the JobStatus popup can read
            // it.
            CurrentJobStatus = statusViewModel;

            CurrentPopupPage = PopupPage.JobStatus;
        }

        public bool ExitFromOnJobExtension
        {
            get
            {
                return this.exitFromOnJobExtension;
            }

            set => this.ChangeProperty(PropertyExitFromOnJobExtension, value, ref this.exitFromOnJobExtension);
        }

        public bool ExitFromOffJobExtension
        {
            get
            {
                return this.exitFromOffJobExtension;
            }

            set => this.ChangeProperty(PropertyExitFromOffJobExtension, value, ref this.exitFromOffJobExtension);
        }
    }
}
