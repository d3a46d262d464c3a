/*
 * Turns the values collected in JobPropertiesModel into a job, either new through CreateJob or
 * cloned from a template through CreateJobFromTemplate. Both methods read the model first and call
 * ResetJobProperties only after the job exists. The model therefore has to be filled before either
 * call, and it is reset afterwards.
 */
using System;
using System.Collections.Generic;
using Ralsanex.TestFlow.JobManager.Client;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Models;

namespace Ralsanex.TestFlowNG.ViewModels.Create
{
    public class JobCreationService
    {
        private readonly JobPropertiesModel jobPropertiesModel;
        private readonly IUserAuthentication userAuthentication;

        public JobCreationService(JobPropertiesModel jobPropertiesModel, IUserAuthentication userAuthentication)
        {
            this.jobPropertiesModel = jobPropertiesModel;
            this.userAuthentication = userAuthentication;
        }

        public void CreateJob()
        {
        	var generalProperties = new List<IGeneralProperty>();
            generalProperties.Add(JobManager.Factory.CreateGeneralProperty("Company",
            	this.jobPropertiesModel.Company, true, GeneralPropertyCategory.BasicInfo));
            generalProperties.Add(JobManager.Factory.CreateGeneralProperty("Customer",
            	this.jobPropertiesModel.Customer, true, GeneralPropertyCategory.BasicInfo));
            // Operator A is the one value replaced by an empty string when null; the others are
            // passed as they are.
            generalProperties.Add(JobManager.Factory.CreateGeneralProperty("Operator A",
            	(this.jobPropertiesModel.OperatorA == null ? string.Empty : this.jobPropertiesModel.OperatorA), true, GeneralPropertyCategory.BasicInfo));
            generalProperties.Add(JobManager.Factory.CreateGeneralProperty("Operator B",
            	this.jobPropertiesModel.OperatorB, true, GeneralPropertyCategory.BasicInfo));
            generalProperties.Add(JobManager.Factory.CreateGeneralProperty("Location A",
            	this.jobPropertiesModel.LocationA, true, GeneralPropertyCategory.BasicInfo));
            generalProperties.Add(JobManager.Factory.CreateGeneralProperty("Location B",
            	this.jobPropertiesModel.LocationB, true, GeneralPropertyCategory.BasicInfo));
            // The due date is always created empty.
            generalProperties.Add(JobManager.Factory.CreateGeneralProperty("Due Date",
                string.Empty, true, GeneralPropertyCategory.BasicInfo));

            var newJob = JobManager.Factory.CreateNewJob(this.jobPropertiesModel.Job, generalProperties);
            // The job is registered through JobHandler, and the logged-in user is assigned to it
            // as Technician.
            JobHandler.Self().CreateJob(newJob).JobOperations.AssignOperator(userAuthentication.CurrentLoginUser,
                Operator.Technician);

            this.jobPropertiesModel.ResetJobProperties();
        }

        public Guid CreateJobFromTemplate(JobViewModel templateJob)
        {
            var properties = new Dictionary<string, string>();
            // Dictionary.Add throws ArgumentException on a repeated key, so a custom property
            // named like one of these seven fixed keys, e.g. "Company", makes this method throw
            // before the job is cloned.
            properties.Add("Job", this.jobPropertiesModel.Job);
            properties.Add("Company", this.jobPropertiesModel.Company);
            properties.Add("Customer", this.jobPropertiesModel.Customer);
            properties.Add("Operator A", this.jobPropertiesModel.OperatorA);
            properties.Add("Operator B", this.jobPropertiesModel.OperatorB);
            properties.Add("Location A", this.jobPropertiesModel.LocationA);
            properties.Add("Location B", this.jobPropertiesModel.LocationB);

            // Custom properties are optional; a null collection leaves just the seven fixed
            // entries.
            if (this.jobPropertiesModel.CustomProperties != null)
            {
                foreach (var customProperty in this.jobPropertiesModel.CustomProperties)
                {
                    properties.Add(customProperty.Key, customProperty.Value);
                }
            }

            // The clone is created in the Active category with the new job name and the property
            // values collected above.
            var newJobFromTemplate = Utility.CloneJob(templateJob.JobManager, jobPropertiesModel.Job, JobCategory.Active.ToString(), properties);
            
            // The template choice is cleared along with the other properties, so the next job
            // starts without a template.
            this.jobPropertiesModel.SelectedTemplateId = Guid.Empty;
            this.jobPropertiesModel.ResetJobProperties();

            // Returns the new job's unique identifier so the caller can locate the job.
            return newJobFromTemplate.ObjectUniqueIdentifier;
        }
    }
}
