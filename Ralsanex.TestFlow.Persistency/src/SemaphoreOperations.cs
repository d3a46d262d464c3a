using System.Threading;

namespace Ralsanex.TestFlow.Persistency
{
    /// <summary>
    /// Wraps semaphores with a count of 1, one per key in this process (named system semaphores
    /// are not supported on this runtime). The job semaphore is static, so the whole process can hold only one at a time.
    /// </summary>
    class SemaphoreOperations
    {
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, Semaphore> Semaphores = new System.Collections.Concurrent.ConcurrentDictionary<string, Semaphore>();
        private static Semaphore           JobSemaphore;
        public delegate void DelFunctionCallback();
        public static void SemaphoreOperationCallback(string key, DelFunctionCallback callback, 
                                                      uint millisecondsTimeout)
        {
            Semaphore sem = null;           
            bool acquired = false;
            try
            {
                // One semaphore per key is shared by every caller that uses the same key. An initial
                // count of 1 lets exactly one holder in.
                sem = Semaphores.GetOrAdd(key, k => new Semaphore(1, 1));
                // The uint timeout is cast to int, so values above int.MaxValue turn negative. A
                // value of -1 means wait forever.
                acquired = sem.WaitOne((int)millisecondsTimeout);              

                // apparently it is possible that after wait we do not acquire hence 
                // we need to treat them as errors
                if (acquired)
                {
                    callback();
                    return;
                }
            }

            finally 
            {
                // just to avoid application continues upon exception
                // please note that not releasing same semaphore would cause other application
                // to encounter issue after so many attempts. 
                if (sem != null && acquired)  
                    sem.Release();
            }

            // Reached only when the semaphore could not be taken within the timeout. That case is
            // reported as AbandonedMutexException.
            throw new AbandonedMutexException();
        }

        // The difference with this function compared to function SemaphoreOperationCallback is 
        // that lock of the semaphore stays the same until another semaphore needs to be acquired or
        // if it is explicitly released by caller. 
        public static bool AcquireJobSemaphore(string key, uint millisecondsTimeout)
        {
            // Taking a new job lock first releases the previous one, so opening a job drops the
            // lock on the one opened before.
            if (JobSemaphore != null)
                ReleaseJobSemaphore();
           
            JobSemaphore = Semaphores.GetOrAdd(key, k => new Semaphore(1, 1));
                                
            // apparently it is possible that after wait we do not acquire hence 
            // we need to treat them as errors
            if (JobSemaphore.WaitOne((int)millisecondsTimeout))
                return true;

            // On timeout no lock is held, so the field is cleared to stop ReleaseJobSemaphore from
            // calling Release on a semaphore it never acquired.
            JobSemaphore = null; 
            return false;
        }

        
        public static void ReleaseJobSemaphore()
        {
            if (JobSemaphore != null)
            {
                // Release is called only on a semaphore this process acquired, and the field is
                // set to null so a second release does nothing.
                JobSemaphore.Release();
                JobSemaphore = null;
            }
        }

    }
}
