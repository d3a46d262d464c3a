/*
 * Base for objects that raise PropertyChanged, sending each notification to the thread that called
 * SaveContext. InternalRun posts the work to the saved SynchronizationContext when called from a
 * different thread, and otherwise runs it at once. Either way, BeforeRunAction first applies the
 * cultures stored with SetCultures on the thread that executes the work. ChangeProperty stores a
 * new value and raises the event only when the value differs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Ralsanex.Olx.Core
{
    public abstract class NotifierObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Being thread-static, SetCultures sets values only for its calling thread, and
        /// BeforeRunAction reads the values of the thread it runs on, so posted work sees the
        /// cultures set on the context's thread, not the caller's.
        /// </summary>
        [ThreadStatic]
        private static CultureInfo currentCulture;

        [ThreadStatic]
        private static CultureInfo currentUICulture;

        private static SendOrPostCallback beforeRunAction;
        
        public static void SetCultures(CultureInfo currentUICulture, CultureInfo currentCulture)
        {
            NotifierObject.currentUICulture = currentUICulture;
            NotifierObject.currentCulture = currentCulture;
        }
        
        public int ThreadId { get; set; }

        public System.Threading.SynchronizationContext SynchronizationContext { get; set; }

        static NotifierObject()
        {
            // One delegate instance is reused for every Post.
            beforeRunAction = BeforeRunAction; 
        }

        public void SaveContext()
        {
            ThreadId = Thread.CurrentThread.ManagedThreadId;
            SynchronizationContext = SynchronizationContext.Current;
        }

        public void Run(SendOrPostCallback action)
        {
            InternalRun(action);
        }

        public void Run(Action action)
        {
            InternalRun(action);
        }

        internal void InternalRun(object action)
        {
            // Until SaveContext runs, or when it ran on a thread without a context, the work runs
            // inline on the caller's thread.
            if (this.ThreadId != Thread.CurrentThread.ManagedThreadId && this.SynchronizationContext != null )
            {
                this.SynchronizationContext.Post(beforeRunAction, action);
            }
            else
            {
                BeforeRunAction(action);
            }
        }

        private static void BeforeRunAction(object state)
        {
            if (currentCulture != null)
            {
                Thread.CurrentThread.CurrentCulture = currentCulture;
            }

            if (currentUICulture != null)
            {
                Thread.CurrentThread.CurrentUICulture = currentUICulture;
            }

            if (state is SendOrPostCallback cb)
            {
                cb(null);
            }
            else if (state is Action action)
            {
                action();
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Handlers are read once here, so posted work invokes the handlers subscribed at the
            // time of the change.
            var handler = PropertyChanged;
            if (handler != null)
            {
                var args = new PropertyChangedEventArgs(propertyName);
                var action = new SendOrPostCallback(
                    (state) =>
                    {
                        handler(this, args);
                    });

                this.Run(action);
            }
        }

        protected virtual bool ChangeProperty<T>(T value, ref T valueRef, [CallerMemberName] string propertyName = null)
        {
            return ChangeProperty(value, ref valueRef, null, null, propertyName);
        }

        protected virtual bool ChangeProperty<T>(T value, ref T valueRef, Action<T> beforeChange,
            Action<T> afterChange, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(value, valueRef))
            {
                return false;
            }

            // beforeChange gets the old value and afterChange the new one, each skipped when that
            // value is null; e.g. setting "a" over null calls only afterChange("a"). Value types
            // are never null, so both run for them.
            if (beforeChange != null && valueRef != null)
            {
                beforeChange.Invoke(valueRef);
            }

            valueRef = value;

            if (afterChange != null && valueRef != null)
            {
                afterChange.Invoke(valueRef);
            }

            OnPropertyChanged(propertyName);

            return true;
        }
    }
}
