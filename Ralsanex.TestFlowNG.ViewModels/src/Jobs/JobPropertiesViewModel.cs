/*
 * Backs the job properties modal page by exposing the job's general properties through an edit
 * model, deciding whether they may be edited, and writing changes back to the job manager. The
 * constructor takes the selected job from the jobs list, initializes the close command with this
 * instance, computes editability from the current user, the job's author and type and its
 * executed-test counts, and builds the table of editable property keys to localized labels.
 * UpdateJob validates the job name on the calling thread, then writes each changed property in the
 * background and starts a sync if anything changed. If construction throws, a deleted-job dialog
 * is shown and the page closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using System.Windows;
using System.Windows.Input;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Jobs
{
    public class JobPropertiesViewModel : BaseViewModel
    {
        /// <summary>
        /// A job name shorter than this after trimming is rejected by UpdateJob.
        /// </summary>
        private const int MinimumLength = 1;
        private readonly TestFlowDialogService _dialogService;
        private readonly EditJobPropertiesModel _editJobPropertiesModel;
        private readonly JobViewModel _jobViewModel;
        public static readonly string PropertyIsJobPropertyEditable = "IsJobPropertyEditable";
        private readonly IUserAuthentication _authentication;
        private readonly ApplicationStates appStates;
        /// <summary>
        /// Static, like currentPredefinedProperty, so the value is shared by every instance and
        /// kept when the page is closed and reopened.
        /// </summary>
        private static IGeneralProperty selectedGeneralProperty;
        private bool isJobPropertyEditable;
        private static string currentPredefinedProperty;
        /// <summary>
        /// Filled by FillUpAllowedProperties; maps general property keys to localized labels and
        /// leaves out the job name.
        /// </summary>
        private Dictionary<string, string> allowedProperties;

        public IGeneralProperty SelectedGeneralProperty
        {
            get { return selectedGeneralProperty; }
            set { selectedGeneralProperty = value; }
        }

        public string CurrentPredefinedProperty
        {
            get { return currentPredefinedProperty; }
            set { currentPredefinedProperty = value; }
        }

        public ApplicationStates AppStates
        {
            get
            {
                return appStates;
            }
        }

        public Dictionary<string, string> AllowedProperties
        {
            get { return allowedProperties; }
            set { allowedProperties = value; }
        }

        public JobPropertiesViewModel(
            JobsViewModel jobsViewModel,
            EditJobPropertiesModel editJobPropertiesModel,
            TestFlowDialogService dialogService,
            ApplicationStates appStates,
            IUserAuthentication authentication,
            CloseJobPropertiesCommand closeModalPageCommand)
        {
            try
            {
                _editJobPropertiesModel = editJobPropertiesModel;
                closeModalPageCommand.Initialize(this);
                CloseCommand = closeModalPageCommand;
                _dialogService = dialogService;
                this.appStates = appStates;
                _jobViewModel = jobsViewModel.SelectedJob;
                _authentication = authentication;
                // Must run after _jobViewModel and _authentication are assigned, since
                // CheckPropertiesEditable reads both.
                IsJobPropertyEditable = CheckPropertiesEditable();

                FillUpAllowedProperties();
            }
            catch (Exception)
            {
                // CloseCommand is null-checked because the failure may come before it was
                // assigned.
                TaskRunner.Current.RunNotOnUiThread(() =>
                {
                    dialogService.ShowDialogAndWait(DialogMessage.DeletedJobInUse);
                    CloseCommand?.Execute(null);
                });
            }
        }

        public ICommand CloseCommand { get; private set; }
        public bool IsJobPropertyEditable
        {
            get
            {
                return isJobPropertyEditable;
            }
            private set
            {
                ChangeProperty(PropertyIsJobPropertyEditable, value, ref isJobPropertyEditable);
            }
        }

        public string JobName
        {
            get { return _editJobPropertiesModel.Job; }
            // These setters trim before storing, so values set through them reach the edit model
            // without surrounding whitespace.
            set { _editJobPropertiesModel.Job = value.Trim(); }
        }

        public string CustomerName
        {
            get { return _editJobPropertiesModel.Customer; }
            set { _editJobPropertiesModel.Customer = value.Trim(); }
        }

        public string Company
        {
            get { return _editJobPropertiesModel.Company; }
            set { _editJobPropertiesModel.Company = value.Trim(); }
        }

        public string LocationA
        {
            get { return _editJobPropertiesModel.LocationA; }
            set { _editJobPropertiesModel.LocationA = value.Trim(); }
        }

        public string LocationB
        {
            get { return _editJobPropertiesModel.LocationB; }
            set { _editJobPropertiesModel.LocationB = value.Trim(); }
        }

        /// <summary>
        /// Read-only here, yet still written back by UpdateJob whenever the model reports the value
        /// as changed.
        /// </summary>
        public string OperatorA
        {
            get { return _editJobPropertiesModel.OperatorA; }
        }

        public string OperatorB
        {
            get { return _editJobPropertiesModel.OperatorB; }
        }

        public List<CustomPropertyModel> CustomProperties
        {
            get { return _editJobPropertiesModel.CustomProperties; }
            set { _editJobPropertiesModel.CustomProperties = value; }
        }

        /// <summary>
        /// Returns false only for a blank job name, so the caller can keep the page open. Otherwise
        /// it returns true immediately, before the background update has run, and a missing or
        /// deleted job counts as nothing to save.
        /// </summary>
        public bool UpdateJob()
        {
            if (_jobViewModel == null)
            {
                return true;
            }
            
            if (_jobViewModel.Model.IsDeleted)
            {
                return true;
            }

            // E.g. a name of three spaces trims to length 0, below MinimumLength of 1, so the
            // required-name dialog is shown.
            if (_editJobPropertiesModel.Job.Trim().Length < MinimumLength)
            {
                _dialogService.ShowDialog(DialogMessage.JobNameRequired);
                return false;
            }

            TaskRunner.Current.RunNotOnUiThread(() =>
            {
                // Maps each general property's display name to its identifier; ToDictionary throws
                // if two properties share a display name.
                var propDict = _jobViewModel.JobManager.Job.GeneralProperties.ToDictionary(x => x.DisplayName, x => x.ObjectUniqueIdentifier);

                var changed = false;
                // With &=, updateResult stays true only if every individual update succeeded.
                var updateResult = true;
                try
                {
                    updateResult &= UpdateProperty(propDict, "Job", JobName, ref changed);
                    updateResult &= UpdateProperty(propDict, "Company", Company, ref changed);
                    updateResult &= UpdateProperty(propDict, "Customer", CustomerName, ref changed);
                    updateResult &= UpdateProperty(propDict, "Operator A", OperatorA, ref changed);
                    updateResult &= UpdateProperty(propDict, "Operator B", OperatorB, ref changed);
                    updateResult &= UpdateProperty(propDict, "Location A", LocationA, ref changed);
                    updateResult &= UpdateProperty(propDict, "Location B", LocationB, ref changed);


                    if (CustomProperties != null)
                    {
                        foreach (var modItem in CustomProperties)
                        {
                            // Custom properties go through the same check by key; a key with no
                            // matching general property is skipped.
                            updateResult &= UpdateProperty(propDict, modItem.Key, modItem.Value.Trim(), ref changed);
                        }
                    }
                }
                catch(Exception e)
                {
                    // An exception stops the remaining updates but is only logged; properties
                    // already written stay written and still trigger the sync below.
                    Log.LogException(this, e);
                }

                if (changed)
                {
                    // Sync starts once, after all writes, and only if at least one property was
                    // reported changed.
                    _jobViewModel.StartSync();
                }
            });

            return true;
        }

        private bool UpdateProperty(Dictionary<string, Guid> propDict, string key, string value, ref bool changed)
        {
            // A property is written only if the model says its value differs and the job has a
            // property with that display name; otherwise it counts as success and leaves changed
            // alone. changed is only ever set to true, so once set it stays true for the rest of
            // the batch.
            if (_jobViewModel.Model.GeneralPropertyChanged(key, value) && propDict.ContainsKey(key))
            {
                changed = true;
                return _jobViewModel.JobManager.JobOperations.UpdateGeneralPropertyValue(propDict[key], value);
            }
            return true;
        }

        private bool CheckPropertiesEditable()
        {
            var currentUser = _authentication.CurrentLoginUser.UserId;
            var author = _jobViewModel.Job.Author;
            var executedCount = _jobViewModel.Model.PassCount + _jobViewModel.Model.FailCount + _jobViewModel.Model.UnknownCount;
            // Read-only once the job has any executed test (pass, fail or unknown), or when it is
            // a completed job whose author differs from the current user, compared
            // case-insensitively. E.g. PassCount 0, FailCount 1, UnknownCount 0 gives 1 executed,
            // so even the author cannot edit.
            if ((author != null && _jobViewModel.Model.JobType == JobType.Completed && !currentUser.Equals(author.UserId, StringComparison.InvariantCultureIgnoreCase)) || executedCount > 0)
            {
                return false;
            }

            return true;

        }

        private void FillUpAllowedProperties()
        {
            // Keys match the display names UpdateJob writes for general properties.
            allowedProperties = new Dictionary<string, string>()
            {
                {"Company", ResourceTestFlowMobile.GENERAL_COMPANY },
                {"Customer", ResourceTestFlowMobile.GENERAL_CUSTOMER },
                {"Operator A", ResourceTestFlowMobile.OPERATORA },
                {"Operator B", ResourceTestFlowMobile.OPERATORB },
                {"Location A", ResourceTestFlowMobile.GENERAL_LOCATION_A },
                {"Location B", ResourceTestFlowMobile.GENERAL_LOCATION_B }
            };
        }
    }
}
