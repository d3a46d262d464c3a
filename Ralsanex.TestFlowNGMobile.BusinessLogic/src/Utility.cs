using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Client; 
using Ralsanex.TestFlow.JobManager.Definitions;
using Constants = Ralsanex.TestFlow.JobManager.Client.Constants;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    /// <summary>
    /// Class with different utility and extension methods to the core TestFlow API.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// The configuration folder name path
        /// </summary>
        public static readonly string ConfigurationsFolder= "Configurations";

        /// <summary>
        /// Retrieves the Job folder path.
        /// </summary>
        /// <returns></returns>
        public static string GetJobFolderPath()
        {
            // The path depends on the current login user, so its value changes after a different
            // user signs in.
            return Constants.GetUserJobsFolder(JobManager.GetAuthentication().CurrentLoginUser);
        }

        /// <summary>
        /// An extension method to Job(ISummary) to return the value of the parameter 
        /// having the displayName matching the given input
        /// </summary>
        /// <param name="jobSummary">An instance of Job Metadata</param>
        /// <param name="defaultPropertyKey">Display Name of the property that is to be fetched</param>
        /// <returns>Value of the property if any property has the same displayName</returns>
        public static string GetDefaultPropertyValue(this IJobSummary jobSummary, string defaultPropertyKey)
        {
            // Uses the first property whose display name matches without regard to case. Throws if
            // GeneralProperties is null or any DisplayName is null.
            var property = jobSummary.GeneralProperties.Find(gp => gp.DisplayName.Equals(defaultPropertyKey, StringComparison.OrdinalIgnoreCase));
            if (property != null)
            {
                return property.Value;
            }
            // Returns an empty string rather than null when nothing matches, so callers cannot
            // tell an absent property from an empty value.
            return string.Empty;
        }

        /// <summary>
        /// Method to update or add new to the userComment
        /// </summary>
        /// <param name="jobManagerInternal">An instance of the JobManager class</param>
        /// <param name="newComment">Job (User)Comment</param>
        /// <param name="newPreDefComment">Predefuned Job Comment</param>
        public static void AddOrUpdateJobComments(this IJobManager jobManagerInternal, string newComment, string newPreDefComment)
        {
            // The call is skipped only when both values are null. An empty string still creates or
            // updates the comment.
            if (newComment == null && newPreDefComment == null)
            {
                return;
            }

            // Only the first job comment is ever updated, and any later comments are left
            // untouched.
            var comment = jobManagerInternal.Job.Comments.FirstOrDefault();

            if (comment != null)
            {
                jobManagerInternal.JobOperations.UpdateUserComments(comment.ObjectUniqueIdentifier, newComment, newPreDefComment);
            }
            else
            {
                jobManagerInternal.JobOperations.AddUserComments(JobManager.Factory.CreateUserComment(newComment, newPreDefComment));
            }
        }

        /// <summary>
        /// An extension method to IJobManager to clone the existing Job and assign an exptected name.
        /// </summary>
        /// <param name="jobManager">An instance of the JobManager class</param>
        /// <param name="expectedName">New name of the cloned job</param>
        /// <returns>GUID of the cloned Job</returns>
        public static Guid CloneJob(this IJobManager jobManager, string expectedName)
        {
            // The returned clone is treated as non-null from here on.
            var job = jobManager.JobOperations.CloneJob(expectedName);

            var generalProperty = job.GeneralProperties.FirstOrDefault(gp => gp.DisplayName == "Job");

            // Start the job for testing
            JobManager.For(job);
            // The clone is opened and then released at once, so no manager for the clone stays
            // held after this method returns.
            JobManager.Release(job.ObjectUniqueIdentifier);
            return job.ObjectUniqueIdentifier;
        }

        /// <summary>
        /// Clone a job and assign more properties than just the name..
        /// </summary>
        /// <param name="jobManager">Current job manager</param>
        /// <param name="expectedName">The job name</param>
        /// <param name="jobCategory">The job category type</param>
        /// <param name="generalProperties">The rest of the properties</param>
        /// <returns></returns>
        public static IJob CloneJob(this IJobManager jobManager, string expectedName, string jobCategory, Dictionary<string, string> generalProperties)
        {
            // Same For-then-Release sequence as the single-name overload, but the job itself is
            // returned instead of just its id.
            var job = jobManager.JobOperations.CloneJob(expectedName, jobCategory, generalProperties);
            // Start the job for testing
            JobManager.For(job);
            JobManager.Release(job.ObjectUniqueIdentifier);
            return job;
        }

        /// <summary>
        /// An extension method to IJob to retrieve the test Inside the Job
        /// </summary>
        /// <param name="job">An instance of IJob</param>
        /// <param name="testGuid">GUID of the test</param>
        /// <returns>Test</returns>
        public static ITest GetTest(this IJob job, Guid testGuid)
        {
            // A null job or null test list gives null instead of throwing.
            if (job == null || job.Tests == null)
            {
                return null;
            }
            return job.Tests.FirstOrDefault(t => t.ObjectUniqueIdentifier == testGuid);
        }

        /// <summary>
        /// An extension method to IJob that helps to retrieve the TestCategory for a Test
        /// </summary>
        /// <param name="job">An instance of IJob</param>
        /// <param name="testGuid">GUID of the test guid</param>
        /// <returns>returns the test category.</returns>
        public static ITestCategory GetTestCategory(this IJob job, Guid testGuid)
        {
            var test = GetTest(job, testGuid);
            if (test == null || job.TestCategories == null)
            {
                return null;
            }
            // Null when the test is missing, the categories are null, or no category matches the
            // test's category id.
            return job.TestCategories.FirstOrDefault(t => t.ObjectUniqueIdentifier == test.TestCategory);
        }

        /// <summary>
        /// Extension method checks if the job has the Generic Test category assigned to it.
        /// </summary>
        /// <param name="job"></param>
        /// <param name="testGuid"></param>
        /// <returns></returns>
        public static bool IsGenericTestCategory(Ralsanex.TestFlow.JobManager.Definitions.IJob job, Guid testGuid)
        {
            // Not declared as an extension method, so it must be called as
            // Utility.IsGenericTestCategory(job, id).
            return TestCategories.IsGeneric(job.GetTestCategory(testGuid));
        }

        /// <summary>
        /// An extension method to IJob that helps to assign Operator.
        /// </summary>
        /// <param name="jobOperations">An instance of JobOperations</param>
        /// <param name="selfAssignedOperator">Operator A or Operator B </param>
        /// <param name="assignBothOperators">indicates if both the operators should be assigned</param>
        /// <param name="loggedInUser">The logged in user</param>
        public static void AssignOperators(this IJobOperations jobOperations, Operator selfAssignedOperator, bool assignBothOperators, IUser loggedInUser)
        {
            if (jobOperations == null)
            {
                return;
            }
            // With assignBothOperators true, the user is assigned as A and then as B, in that
            // order.
            if (assignBothOperators || selfAssignedOperator.Equals(Operator.A))
            {
                jobOperations.AssignOperator(loggedInUser, Operator.A);
            }
            if (assignBothOperators || selfAssignedOperator.Equals(Operator.B))
            {
                jobOperations.AssignOperator(loggedInUser, Operator.B);
            }
        }

        /// <summary>
        /// Method to add or update test comments
        /// </summary>
        /// <param name="testOperations">An instance of the TestOperations class</param>
        /// <param name="commentString">Test (User) Comment</param>
        /// <param name="predefinedCommentString">Predefined Test Comment</param>
        public static void AddOrUpdateTestComments(this ITestOperations testOperations, string commentString, string predefinedCommentString)
        {
            if (testOperations == null)
            {
                return;
            }

            // A test comment already exists, just update it.
            ITestUserComment comment = null;
            // If an existing comment is found, it is overwritten even when both strings are empty,
            // which can clear it.
            if (testOperations.Test?.Comment != null)
            {
                comment = testOperations.Test.Comment;
            }

            if (comment != null)
            {
                testOperations.UpdateUserComments(comment.ObjectUniqueIdentifier, commentString, predefinedCommentString);
                return;
            }

            // If there is no test comment, create one and save it.
            if (String.IsNullOrEmpty(commentString) && String.IsNullOrEmpty(predefinedCommentString))
            {
                return;
            }

            // Create a new TestUserComment.
            var newTestComment = JobManager.Factory.CreateTestUserComment(commentString, predefinedCommentString);
            testOperations.AddUserComments(newTestComment);
        }

        /// <summary>
        /// Checks whether the file extension is a supported result file extention
        /// </summary>
        /// <param name="resultFileExtension"></param>
        /// <returns></returns>
        public static bool IsResultFileExtensionSupported(string resultFileExtension)
        {
            // Exact, case-sensitive match that includes the leading dot. For example ".json" is
            // accepted, while ".JSON" and "json" are not.
            return SDKTypeConverter.GetSupportedResultFileExtensions.Contains(resultFileExtension);
        }
    }
}
