using System;

namespace Ralsanex.TestFlow.JobManager.Definitions
{
    public class Tenant : ITenant
    {
        public string AccountName { get; set; } = string.Empty;

        public string AccountDisplayName { get; set; } = string.Empty;
    }

    /// <summary>
    /// A user: the signed-in user, a job author, the author of a comment.
    /// </summary>
    public class UserBasicInformation : SynchroObject, IUser
    {
        public string UserId { get; set; } = string.Empty;

        public string FirstName { get; set; } = string.Empty;

        public string LastName { get; set; } = string.Empty;

        public string IAMToken { get; set; } = string.Empty;

        public string ServerSessionToken { get; set; } = string.Empty;

        public ITenant Tenant { get; set; } = new Tenant();

        /// <summary>
        /// Operator slots of a job hold the user id of the assigned user.
        /// </summary>
        public string GetOperatorName()
        {
            return UserId;
        }

        public bool IsOperator(string operatorName)
        {
            return !string.IsNullOrEmpty(operatorName) && string.Equals(operatorName.Trim(), GetOperatorName(), StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// A user assigned to a job, in the operator slot whose general property id is Operator.
    /// </summary>
    public class Assignee : UserBasicInformation, IAssigneeInternal
    {
        public Guid Operator { get; set; }
    }
}
