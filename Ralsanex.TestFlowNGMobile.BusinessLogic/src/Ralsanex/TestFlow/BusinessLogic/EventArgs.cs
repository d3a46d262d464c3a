/*
 * Generic event arguments holding one read-only value supplied at construction.
 */
using System;

namespace Ralsanex.TestFlow.BusinessLogic
{
    public class EventArgs<T>:EventArgs
    {
        public EventArgs(T t)
        {
            Data = t;
        }

        public T Data { get; }
    }
}
