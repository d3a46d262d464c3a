/*
 * Holds one replaceable inner view behind a stable object and routes every ITestFlowView call
 * through FunctionOnView. That helper returns a default when no view is set. On the first
 * exception it logs the error, sets InError and drops the view through ChangeView(null), which
 * disposes it. ChangeView disposes the old view before storing a new one and ignores a repeat of
 * the same instance.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlowMobile.SDK;
using System;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic.SDK
{
    /// <summary>
    /// Creates a proxy view, that is kept alive throughout the lifetime of the application, even when the view is closed.
    /// When the proxy itself is closed, the inner view is also discared.
    /// </summary>
    /// <typeparam name="TView"></typeparam>
    public class TestFlowViewProxy<TView> : ITestFlowView where TView : class, ITestFlowView
    {
        #region Properties

        protected TView View { get; private set; }

        /// <summary>
        /// InError is set once and never cleared here, so later failures are only logged and return
        /// the default without dropping the view.
        /// </summary>
        public bool InError { get; private set; }
        #endregion

        #region Methods

        public void ChangeView(TView view)
        {
            if (View == view)
            {
                return;
            }

            if (View != null)
            {
                Dispose();
            }

            View = view;
        }

        
        public void Dispose()
        {
            ActionOnView((v) => v.Dispose());
        }

        public Object MainView { get { return FunctionOnView(v => v.MainView); } }

        public void NotifyViewShowing()
        {
            ActionOnView((v) => v.NotifyViewShowing());
        }

        public void NotifyViewHiding()
        {
            ActionOnView((v) => v.NotifyViewHiding());
        }

        public void NotifyLifeCycleEvent(string eventName)
        {
            ActionOnView((v) => v.NotifyLifeCycleEvent(eventName));
        }

        protected void ActionOnView(Action<TView> action)
        {
            FunctionOnView((v) =>
            {
                action(v);
                // The 0 is a throwaway result that lets an action reuse the single try/catch in
                // FunctionOnView.
                return 0;
            });
        }

        protected T FunctionOnView<T>(Func<TView, T> function)
        {
            return FunctionOnView(function, default(T));
        }

        protected T FunctionOnView<T>(Func<TView, T> function, T defaultValue)
        {
            try
            {
                if (View == null)
                    return defaultValue;
                return function(View);
            }
            catch (Exception ex)
            {
                Log.LogException(this, ex);
                if (InError == false)
                {
                    // InError must be set before ChangeView. ChangeView(null) calls Dispose, which
                    // runs through FunctionOnView again, and a throw there is then caught without
                    // recursing.
                    InError = true;
                    ChangeView(null);
                }
            }

            return defaultValue;
        }

        #endregion
    }
}
