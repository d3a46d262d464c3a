namespace Ralsanex.TestFlowMobile.SDK
{
    using System;

    /// <summary>
    /// An interface implemented by TestFlow and exposed to extensions
    /// to perform an explicit Test properties (DB) transaction.
    /// </summary>
    public interface ITestTransaction
    {
        /// <summary>
        /// Gets the unique identifier of the updated test.
        /// </summary>
        Guid TestUniqueId { get; }

        /// <summary>
        /// Commits all changes to the test.
        /// </summary>
        void Commit();

        /// <summary>
        /// Rolls back all changes to the test.
        /// </summary>
        void Rollback();
    }
}
