using System.Collections.Generic;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic.Models
{
    /// <summary>
    /// EditJobPropertiesModel class which is used to define a new job's properties from Edit Job Properties UI.
    /// </summary>
    public class EditJobPropertiesModel : NotifierObject
    {
        /// <summary>
        /// These are plain auto-properties, so changing them raises no property change notification
        /// despite the NotifierObject base.
        /// </summary>
        public string Job { get; set; }

        public string Company { get; set; }

        public string Customer { get; set; }

        public string OperatorA { get; set; }

        public string OperatorB { get; set; }

        public string LocationA { get; set; }

        public string LocationB { get; set; }

        /// <summary>
        /// Starts as null until it is assigned.
        /// </summary>
        public List<CustomPropertyModel> CustomProperties { get; set; }
    }
}
