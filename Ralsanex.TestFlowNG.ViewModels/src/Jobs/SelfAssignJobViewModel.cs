/*
 * Backs the self-assign page for a job. The constructor takes two commands from the factory, one
 * confirming and one closing, and binds both to this view model. Refresh points it at a job and
 * resets the page flags; SelectedJob stays null until Refresh is first called.
 */
using System.Windows.Input;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNG.ViewModels.Commands;
using Ralsanex.TestFlowNGMobile.BusinessLogic;

namespace Ralsanex.TestFlowNG.ViewModels.Jobs
{
    public class SelfAssignJobViewModel :BaseViewModel
    {
        #region Properties

        /// <summary>
        /// Names raised through ChangeProperty for the bindable flags below.
        /// </summary>
        public static readonly string PropertyIsAssignEnabled = "IsAssignEnabled";
        public static readonly string PropertyIsJobAssigned = "IsJobAssigned";
        public static readonly string PropertyIsJobAssignCancel = "IsJobAssignCancel";
        public static readonly string PropertyIsAssignedOperatorA = "IsAssignedOperatorA";
        public static readonly string PropertyIsAssignedOperatorB = "IsAssignedOperatorB";

        private bool _isAssignedOperatorA;
        private bool _isAssignedOperatorB;
        private bool _isJobAssigned;
        private bool _isJobAssignCancel;

        #endregion Properties

        #region Instances Path

        public JobViewModel SelectedJob { get; private set; }

        public DelegateCommand AssignedCommand { get; private set; }
        public ICommand CloseAssignCommand { get; private set; }

        #endregion Instances Path

        #region Ctor
        public SelfAssignJobViewModel(CommandFactory commandFactory)
        {
            // Each command is initialized with this view model before it is exposed.
            var jAssigncommand = commandFactory.Get<ConfirmSelfAssignCommand>();
            jAssigncommand.Initialize(this);

            AssignedCommand = jAssigncommand;

            var jAssignCancelCommand = commandFactory.Get<CloseSelfAssignCommand>();
            jAssignCancelCommand.Initialize(this);
            
            CloseAssignCommand = jAssignCancelCommand;
        }
        #endregion Constructor

        #region Public methods
        /// <summary>
        /// Clears both outcome flags and marks each operator slot as taken when its name is
        /// non-empty; for example, an empty OperatorA and a set OperatorB give IsAssignedOperatorA
        /// false and IsAssignedOperatorB true.
        /// </summary>
        public void Refresh(JobViewModel jobViewModel)
        {
            SelectedJob = jobViewModel;
            JobModel jobModel = SelectedJob.Model;
            IsJobAssigned = false;
            IsJobAssignCancel = false;
            IsAssignedOperatorA = !string.IsNullOrEmpty(jobModel.OperatorA);
            IsAssignedOperatorB = !string.IsNullOrEmpty(jobModel.OperatorB);
        }
        #endregion Public methods

        #region Properties Implementation.


        public bool IsAssignedOperatorA
        {
            get { return _isAssignedOperatorA; }
            set { ChangeProperty(PropertyIsAssignedOperatorA, value, ref _isAssignedOperatorA); }
        }

        public bool IsAssignedOperatorB
        {
            get { return _isAssignedOperatorB; }
            set { ChangeProperty(PropertyIsAssignedOperatorB, value, ref _isAssignedOperatorB); }
        }
        public bool IsJobAssigned
        {
            get { return _isJobAssigned; }
            set { ChangeProperty(PropertyIsJobAssigned, value, ref _isJobAssigned); }
        }

        public bool IsJobAssignCancel
        {
            get { return _isJobAssignCancel; }
            set { ChangeProperty(PropertyIsJobAssignCancel, value, ref _isJobAssignCancel); }
        }
        #endregion Properties Implementation.
    }
}
