/*
 * Base for factories that resolve instances from the injected container and, when a log output is
 * set, log how long each resolution took.
 */
using System;
using Ralsanex.Olx.Core.Logs;

namespace Ralsanex.Olx.Core
{
    public abstract class Factory
    {
        protected readonly IIoc Kernel;

        protected Factory(IIoc kernel)
        {
            Kernel = kernel;
        }

        public T Get<T>()
        {
            var start = DateTime.Now;
            try
            {
                return Kernel.Get<T>();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The finally block logs the duration even when resolving fails, while the
                // exception still propagates.
                if (Logger.output != null)
                {
                    Logger.Write(new LogEngineering($"Getting  {typeof(T).Name} took {(DateTime.Now - start).TotalMilliseconds}ms"));
                }
            }
        }
    }
}
