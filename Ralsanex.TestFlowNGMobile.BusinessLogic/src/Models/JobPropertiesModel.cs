using Ralsanex.Mvvm;
using System;
using System.Collections.Generic;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic.Models
{
    /// <summary>
    /// JobPropertiesModel class which is used to define a job's properties from Job Properties UI.
    /// </summary>
    public class JobPropertiesModel : NotifierObject
    {
        /// <summary>
        /// These are auto-properties and do not raise change notifications.
        /// </summary>
        public string Job {  get; set; }

        public string Company {  get; set; }

        public string Customer {  get; set; }

        public string OperatorA {  get; set; }

        public string OperatorB {  get; set; }

        public string LocationA {  get; set; }

        public string LocationB {  get; set; }
        
        public List<CustomPropertyModel> CustomProperties { get; set; }

        public Guid SelectedTemplateId { get; set; }

        /// <summary>
        /// Method to clear all job property values from the model
        /// </summary>
        public void ResetJobProperties()
        {
            // Strings are reset to empty rather than null. SelectedTemplateId is left unchanged.
            Job = string.Empty;
            Company = string.Empty;
            Customer = string.Empty; 
            LocationA = string.Empty; 
            LocationB = string.Empty;
            OperatorA = string.Empty; 
            OperatorB = string.Empty;
            // The existing list is cleared in place, so any holders of the same list see it empty.
            // A null list is left as null.
            CustomProperties?.Clear();
        }

    }
}
