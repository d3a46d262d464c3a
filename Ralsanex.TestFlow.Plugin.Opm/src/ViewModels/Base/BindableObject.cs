/*
 * Base for view models that raise PropertyChanged. Property values can live in a dictionary keyed
 * by property name through Get and Set, or in backing fields through ChangeProperty.
 * CallerMemberName fills in the name when a property accessor calls these members. Set raises the
 * event when the value differs, and can also raise events for dependent properties named by the
 * caller. DisposeProperties disposes every stored value that implements IDisposable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ralsanex.TestFlow.Plugin.Opm.Extensions;


namespace Ralsanex.TestFlow.Plugin.Opm.ViewModels.Base
{
    public abstract class BindableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Values are stored as object, keyed by property name, and cast back to T on every read.
        /// </summary>
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected T Get<T>([CallerMemberName] string propertyName = null)
        {
            // A property that was never set reads as default(T) through FindOrCreate.
            return (T) properties.FindOrCreate(propertyName, () => default(T));
        }

        protected T Get<T>(Func<T> factory, [CallerMemberName] string propertyName = null)
        {
            return (T) properties.FindOrCreate(propertyName, () => (object) factory());
        }

        protected void Set<T>(T value, [CallerMemberName] string propertyName = null)
        {
            InternalSet(value, propertyName);
        }

        /// <summary>
        /// Dependent names are notified only when the main value actually changed. For example,
        /// Set(x, "A", "B") raises A and then B, or raises nothing.
        /// </summary>
        protected void Set<T>(T value, string propertyName, params string[] dependentPropertyNames)
        {
            if (InternalSet(value, propertyName))
            {
                foreach (var dependentPropertyName in dependentPropertyNames)
                {
                    OnPropertyChanged(dependentPropertyName);
                }
            }
        }

        private bool InternalSet<T>(T value, string propertyName)
        {
            // The previous value is read before the new one overwrites it, so it can be compared
            // afterwards.
            properties.TryGetValue(propertyName, out var existing);
            properties[propertyName] = value;
            // A missing or null previous value always counts as a change. The first Set(0) on an
            // int raises the event, and a second Set(0) does not.
            if (existing == null || !EqualityComparer<T>.Default.Equals((T) existing, value))
            {
                OnPropertyChanged(propertyName);
                return true;
            }

            return false;
        }


        protected virtual bool ChangeProperty<T>(T value, ref T valueRef,
            [CallerMemberName] string propertyName = null)
        {
            return ChangeProperty(value, ref valueRef, null, null, propertyName);
        }

        protected virtual bool ChangeProperty<T>(T value, ref T valueRef, Action<T> beforeChange,
            Action<T> afterChange, [CallerMemberName] string propertyName = null)
        {
            // Equal values return false without running either callback or raising the event.
            if (EqualityComparer<T>.Default.Equals(value, valueRef))
                return false;

            // beforeChange receives the old value, and only when it is non-null.
            if (beforeChange != null && valueRef != null)
                beforeChange(valueRef);

            valueRef = value;

            // afterChange receives the new value, and only when it is non-null. The event below is
            // raised either way.
            if (afterChange != null && valueRef != null)
                afterChange(valueRef);

            OnPropertyChanged(propertyName);

            return true;
        }

        protected void DisposeProperties()
        {
            // Only dictionary-backed values are disposed. Values kept in fields through
            // ChangeProperty are not disposed here.
            foreach (var property in properties)
            {
                (property.Value as IDisposable)?.Dispose();
            }
        }
    }
}
