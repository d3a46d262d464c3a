using System;
using Ralsanex.TestFlow.JobManager.Definitions;

namespace Ralsanex.TestFlow.JobManager.Client
{
    /// <summary>
    /// Groups the changes made to a test: the job is not synchronised in between, and at the end of
    /// the scope the job is synchronised before Dispose returns.
    /// </summary>
    public class TestSynchronizationContext : IDisposable
    {
        private readonly JobManagerInstance manager;
        private readonly bool synchronizeNow;
        private bool disposed;

        public TestSynchronizationContext(ITestOperations testOperations) : this(testOperations, true)
        {
        }

        protected TestSynchronizationContext(ITestOperations testOperations, bool synchronizeNow)
        {
            manager = ((TestOperations)testOperations).Manager;
            this.synchronizeNow = synchronizeNow;
            manager.BeginTestTransaction();
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            manager.EndTestTransaction(synchronizeNow);
        }
    }

    /// <summary>
    /// Groups the changes made to a test like <see cref="TestSynchronizationContext"/>, but leaves the
    /// synchronisation to the job's worker.
    /// </summary>
    public class TestSynchronizationContextAsync : TestSynchronizationContext
    {
        public TestSynchronizationContextAsync(ITestOperations testOperations) : base(testOperations, false)
        {
        }
    }
}
