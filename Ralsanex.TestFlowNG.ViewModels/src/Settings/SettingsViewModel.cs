/*
 * Backs the general settings page. The operator and local report flags pass straight through to
 * IUserPreferences, while the distance unit and report footer go through ChangeProperty so bound
 * views hear of changes. The distance unit page opens through a push-page command, and
 * DistanceUnitViewModel writes the new unit back into DistanceUnitPreference after storing it.
 */
using System.Windows.Input;
using Ralsanex.Mvvm;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNGMobile.BusinessLogic;
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNG.ViewModels.Settings
{
    public class SettingsViewModel : BaseViewModel
    {
        public static readonly string PropertyDistanceUnitPreference = "DistanceUnitPreference";
        public static readonly string PropertyLocalReportFooter = "LocalReportFooter";

        private readonly IUserPreferences userPreferences;
        private readonly IUserAuthentication authentication;

        /// <summary>
        /// Only a target for ChangeProperty: DistanceUnitPreference's getter returns the stored
        /// preference, not this field.
        /// </summary>
        private string distanceUnitPreference;
        private string localReportFooter;

        public ICommand DisplayDistanceUnitPage { get; private set; }

        public SettingsViewModel(IUserAuthentication authentication, CommandFactory commandFactory, IUserPreferences userPreferences)
        {
            this.userPreferences = userPreferences;
            this.authentication = authentication;

            DisplayDistanceUnitPage = commandFactory.GetPushPageCommand(ApplicationStates.Page.DistanceUnit);
            LocalReportFooter = ResourceTestFlowMobile.SHOW_REPORTING_FOOTER_TEXT;
        }

        public string PageTitle
        {
            get { return ResourceTestFlowMobile.GENERAL_SETTINGS; }
        }

        /// <summary>
        /// These accessors read and write IUserPreferences directly and raise no change notice from
        /// this class.
        /// </summary>
        public bool OperatorAPreference
        {
            get { return userPreferences.OperatorAUnAssignedJobs; }
            set { userPreferences.OperatorAUnAssignedJobs = value; }
        }

        public bool OperatorBPreference
        {
            get { return userPreferences.OperatorBUnAssignedJobs; }
            set { userPreferences.OperatorBUnAssignedJobs = value; }
        }

        public string DistanceUnitPreference
        {
            get { return userPreferences.DistanceUnit; }
            // Callers store the value in IUserPreferences first, as
            // DistanceUnitViewModel.SetDistanceUnit does; this setter only passes it to
            // ChangeProperty.
            set { ChangeProperty(PropertyDistanceUnitPreference, value, ref distanceUnitPreference); }
        }

        public bool LocalReportPreference
        {
            get { return userPreferences.LocalReport; }
            set { userPreferences.LocalReport = value; }
        }

        public bool IsLoggedIn
        {
            // Queried from the authentication service on each read; nothing is cached here.
            get { return authentication.IsLoggedIn(); }
        }

        public string LocalReportFooter
        {
            get { return localReportFooter; }
            set { ChangeProperty(PropertyLocalReportFooter, value, ref localReportFooter); }
        } 
    }
}
