/*
 * Abstracts a UI view with a native handle and Invoke, BeginInvoke and InvokeRequired, shaped like
 * a Windows Forms control.
 */
using System;

namespace Ralsanex.Olx.Core
{
    public interface IView : IDisposable
    {
        IntPtr Handle { get; }

        bool InvokeRequired { get; }

        IAsyncResult BeginInvoke(Delegate method, params object[] args);

        object Invoke(Delegate method, params object[] args);


    }
}
