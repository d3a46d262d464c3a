#region References
using System;
using System.Collections.Generic;
using System.ComponentModel;
#endregion
namespace Ralsanex.Mvvm {
    /// <summary>
    /// Base of the observable objects: raises PropertyChanged only when a property really changes.
    /// </summary>
    public abstract class NotifierObject : INotifyPropertyChanged, IDisposable {
        readonly List<Action> _unchain = new List<Action>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged when it differs from the field; returns
        /// whether it did.
        /// </summary>
        protected bool ChangeProperty<T>(string propertyName, T value, ref T field) {
            if(EqualityComparer<T>.Default.Equals(field, value)) {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// As above, and calls onChanged with the new value once it is stored, before the notification,
        /// so observers of the notification see what onChanged updates.
        /// </summary>
        protected bool ChangeProperty<T>(string propertyName, T value, ref T field, Action<T> onChanged) {
            if(EqualityComparer<T>.Default.Equals(field, value)) {
                return false;
            }
            field = value;
            onChanged?.Invoke(value);
            OnPropertyChanged(propertyName);
            return true;
        }

        protected virtual void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises targetProperty on this object each time source raises sourceProperty, until
        /// Dispose.
        /// </summary>
        protected void ChainProperty(INotifyPropertyChanged source, string sourceProperty, string targetProperty) {
            PropertyChangedEventHandler handler = (sender, e) => {
                if(e.PropertyName == sourceProperty) {
                    OnPropertyChanged(targetProperty);
                }
            };
            source.PropertyChanged += handler;
            _unchain.Add(() => source.PropertyChanged -= handler);
        }

        public virtual void Dispose() {
            foreach(Action unchain in _unchain) {
                unchain();
            }
            _unchain.Clear();
        }
    }
}
