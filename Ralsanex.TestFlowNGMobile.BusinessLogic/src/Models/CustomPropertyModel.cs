using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic.Models
{
    /// <summary>
    /// CustomPropertyModel class which is used to define the custom properties of a job in views where properties are edited.
    /// </summary>
    public class CustomPropertyModel : BaseViewModel
    {

        /// <summary>
        /// Key and Value raise change notifications, unlike the plain auto-properties on the job
        /// property models.
        /// </summary>
        private string tKey;

        private string tValue;

        public string Key
        {
            get { return tKey; }
            set { ChangeProperty(nameof(Key), value, ref tKey); }
        }

        public string Value
        {
            get { return tValue; }
            set { ChangeProperty(nameof(Value), value, ref tValue); }
        }
    }
}
