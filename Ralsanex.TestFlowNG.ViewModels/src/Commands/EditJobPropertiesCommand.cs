/*
 * Prepares and opens the job properties page. Initialize copies the selected job's header fields
 * and its visible custom properties into the shared EditJobPropertiesModel. Execute only pushes
 * the JobProperties page through the factory and does not call Initialize, so the model holds
 * whatever the last Initialize copied.
 */
using System.Collections.Generic;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlow.Utility.Network;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    public class EditJobPropertiesCommand : ExecutingDelegateCommand
    {
        private readonly CommandFactory commandFactory;
        private readonly EditJobPropertiesModel editJobPropertiesModel;
        private readonly Jobs.JobsViewModel jobsViewModel;
        public EditJobPropertiesCommand(CommandFactory commandFactory, EditJobPropertiesModel editJobPropertiesModel, Jobs.JobsViewModel jobsViewModel)
            : base(true)
        {
            this.commandFactory = commandFactory;
            this.editJobPropertiesModel = editJobPropertiesModel;
            this.jobsViewModel = jobsViewModel;
        }

        protected override bool CanExecuteInternal(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Requires a selected job; with SelectedJob null, the first line throws.
        /// </summary>
        public void Initialize()
        {
            var jobModel = jobsViewModel.SelectedJob.Model;
            editJobPropertiesModel.Job = jobModel.Job;
            editJobPropertiesModel.Customer = jobModel.Customer;
            editJobPropertiesModel.Company = jobModel.Company;
            editJobPropertiesModel.LocationA = jobModel.LocationA;
            editJobPropertiesModel.LocationB = jobModel.LocationB;
            editJobPropertiesModel.OperatorA = jobModel.OperatorA;
            editJobPropertiesModel.OperatorB = jobModel.OperatorB;

            // Keeps only visible custom properties, sorted by Order and keyed by display name. Two
            // such properties with the same display name make ToDictionary throw
            // ArgumentException.
            var properties = jobsViewModel.SelectedJob.Job.GeneralProperties.Where(x => x.Category == GeneralPropertyCategory.Custom && x.Visible).OrderBy(s => s.Order).AsEnumerable().ToDictionary(x => x.DisplayName, x => x.Value);
            editJobPropertiesModel.CustomProperties = SetCustomProperties(properties);
        }

        protected override void ExecuteInternal(object parameter)
        {
            // Pushes the page via the factory's push-page command, passing the page as the
            // parameter too.
            commandFactory.GetPushPageCommand(ApplicationStates.ModalPage.JobProperties).Execute(ApplicationStates.ModalPage.JobProperties);
        }

        /// <summary>
        /// Turns each dictionary entry into a CustomPropertyModel with the same key and value; an
        /// empty dictionary gives an empty list.
        /// </summary>
        private List<CustomPropertyModel> SetCustomProperties(Dictionary<string, string> customProperties)
        {
            var returnList = new List<CustomPropertyModel>();
            foreach (var item in customProperties)
            {
                var returnItem = new CustomPropertyModel
                {
                    Key = item.Key,
                    Value = item.Value
                };
                returnList.Add(returnItem);
            }

            return returnList;
        }
    }
}
