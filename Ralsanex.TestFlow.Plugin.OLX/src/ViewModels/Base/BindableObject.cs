/*
 * Property-change base class with two storage styles: Get and Set keep values in a dictionary
 * keyed by the calling property's name, while ChangeProperty writes a backing field the caller
 * owns. Both raise PropertyChanged when the value changes, and Set can also notify dependent
 * properties. DisposeProperties disposes every stored value that implements IDisposable.
 */
namespace Ralsanex.TestFlow.Plugin.OLX.ViewModels.Base
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    using Extensions;

    /// <summary>
    /// Recommended over Xamarins BindableObject. Avoids the loop holes that Xamarins BindableObject has when
    /// setting values or notifying property changes.
    /// </summary>
    public abstract class BindableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// CallerMemberName gives a property's getter and setter the same dictionary key, the
        /// property's name.
        /// </summary>
        protected T Get<T>([CallerMemberName]string propertyName = null)
        {
            return (T)_properties.FindOrCreate(propertyName, () => default(T));
        }

        protected T Get<T>(Func<T> factory, [CallerMemberName]string propertyName = null)
        {
            // The factory runs only when the property has not been stored yet. Its result is
            // boxed, so factories of value types work as well as those of reference types.
            return (T)_properties.FindOrCreate(propertyName, () => factory());
        }

        protected void Set<T>(T value, [CallerMemberName]string propertyName = null)
        {
            InternalSet(value, propertyName);
        }

        protected void Set<T>(T value, string propertyName, params string[] dependantPropertyNames)
        {
            // Dependent names are notified only after a real change, and after the property's own
            // event.
            var valueChanged = InternalSet(value, propertyName);
            if (valueChanged)
            {
                foreach (var dependantPropertyName in dependantPropertyNames)
                {
                    OnPropertyChanged(dependantPropertyName);
                }
            }
        }

        private bool InternalSet<T>(T value, string propertyName)
        {
            // When no entry exists, oldValue stays null, so the first Set of a property always
            // notifies. Example: Set(false) on a bool property with no entry raises
            // PropertyChanged, and a second Set(false) finds false stored and returns false. The
            // value is stored even when unchanged, and the cast throws InvalidCastException if the
            // stored value is not a T.
            _properties.TryGetValue(propertyName, out var oldValue);
            _properties[propertyName] = value;

            if (oldValue == null || !EqualityComparer<T>.Default.Equals((T)oldValue, value))
            {
                OnPropertyChanged(propertyName);
                return true;
            }

            return false;
        }

        protected virtual bool ChangeProperty<T>(T value, ref T valueRef, [CallerMemberName]string propertyName = null)
        {
            return ChangeProperty(value, ref valueRef, null, null, propertyName);
        }

        /// <summary>
        /// Use this instead of directly changing the <see cref="INotifyPropertyChanged"/>
        /// </summary>
        protected virtual bool ChangeProperty<T>(T value, ref T valueRef, Action<T> beforeChange, Action<T> afterChange, [CallerMemberName]string propertyName = null)
        {
            // Equal values return false without running either hook or notifying.
            if (EqualityComparer<T>.Default.Equals(value, valueRef))
            {
                return false;
            }
            // beforeChange sees the old value and afterChange the new one, each skipped when its
            // value is null, and the event fires after both. Example: going from null to x runs
            // only afterChange(x).
            if (beforeChange != null && valueRef != null)
            {
                beforeChange(valueRef);
            }
            valueRef = value;
            if (afterChange != null && valueRef != null)
            {
                afterChange(valueRef);
            }
            OnPropertyChanged(propertyName);
            return true;
        }

        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        protected void DisposeProperties()
        {
            // Values are disposed but stay in the dictionary, so a later Get returns the disposed
            // object.
            foreach (var property in _properties)
            {
                (property.Value as IDisposable)?.Dispose();
            }
        }
    }
}
