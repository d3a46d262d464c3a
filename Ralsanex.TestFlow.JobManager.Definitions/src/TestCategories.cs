using System;
using System.Linq;

namespace Ralsanex.TestFlow.JobManager.Definitions
{
    /// <summary>
    /// Kinds of test categories. A category whose Type names a test plug-in (OLX, OPM, ...) is
    /// run by that plug-in; the generic task categories are done by hand and take a verdict
    /// that cycles through two, three or four states.
    /// </summary>
    public static class TestCategories
    {
        public const string TwoStateTask = "TwoStateTask";

        public const string ThreeStateTask = "ThreeStateTask";

        public const string FourStateTask = "FourStateTask";

        public static bool IsTwoStateTaskTestCategory(string type)
        {
            return string.Equals(type, TwoStateTask, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsThreeStateTaskTestCategory(string type)
        {
            return string.Equals(type, ThreeStateTask, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsFourStateTaskTestCategory(string type)
        {
            return string.Equals(type, FourStateTask, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsGeneric(ITestCategory testCategory)
        {
            return testCategory != null
                && (IsTwoStateTaskTestCategory(testCategory.Type) || IsThreeStateTaskTestCategory(testCategory.Type) || IsFourStateTaskTestCategory(testCategory.Type));
        }
    }

    /// <summary>
    /// The general properties every job has.
    /// </summary>
    public static class DefaultPropertyKeys
    {
        public const string Job = "Job";
        public const string Company = "Company";
        public const string Customer = "Customer";
        public const string OperatorA = "Operator A";
        public const string OperatorB = "Operator B";
        public const string LocationA = "Location A";
        public const string LocationB = "Location B";
        public const string DueDate = "Due Date";

        private static readonly string[] Keys = { Job, Company, Customer, OperatorA, OperatorB, LocationA, LocationB, DueDate };

        /// <summary>
        /// Returns the default key the given name stands for (in its own spelling), else the
        /// trimmed name itself, or null for a name that is no default key when only default keys
        /// are wanted.
        /// </summary>
        public static string EnsureValidKey(string key, bool onlyDefaultKeys)
        {
            if (string.IsNullOrWhiteSpace(key))
                return null;
            var trimmed = key.Trim();
            var defaultKey = Keys.FirstOrDefault(k => string.Equals(k, trimmed, StringComparison.OrdinalIgnoreCase));
            if (defaultKey != null)
                return defaultKey;
            return onlyDefaultKeys ? null : trimmed;
        }
    }
}
