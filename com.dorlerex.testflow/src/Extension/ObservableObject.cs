using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;


namespace Ralsanex.TestFlowNGMobile.App.Extension
{
    /// <summary>
    /// Provides a base implementation of <see cref="INotifyPropertyChanged"/> 
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when a property value changes
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises change notification event
        /// </summary>
        /// <param name="propertyName">
        /// This parameter is optional as it can be provided automatically by the 
        /// the <see href="http://msdn.microsoft.com/en-us/library/system.callermembernameattribute.aspx">
        /// CallerMemberName</see> attribute 
        /// </param>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the handler first means a subscriber removed on another thread between the
            // null check and the call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Sets and raises change notification for a property
        /// </summary>
        /// <typeparam name="T">Type of the property</typeparam>
        /// <param name="propertyName">Name of the property</param>
        /// <param name="backingField">Reference to the property</param>
        /// <param name="newValue">New value for the property</param>
        /// <param name="beforeChange">Action to perform before the change</param>
        /// <param name="afterChange">Action to perform after the change</param>
        protected virtual void Set<T>(string propertyName, ref T backingField, T newValue, Action beforeChange = null, Action afterChange = null)
        {
            // Unlike SetProperty, this overload needs a property name passed in, since it has no
            // CallerMemberName default.
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentException("propertyName");
            }

            // this prevents care-taking properties from creating excessive
            // change notification events
            if (backingField == null && newValue == null ||
                backingField != null && backingField.Equals(newValue))
            {
                // An equal value leaves the field unchanged and runs neither callback.
                return;
            }

            // Runs while the field still holds the old value; the change event and afterChange run
            // only after it is stored.
            if (beforeChange != null)
            {
                beforeChange();
            }

            backingField = newValue;
            OnPropertyChanged(propertyName);

            if (afterChange != null)
            {
                afterChange();
            }
        }

        /// <summary>
        /// Raises change notification event
        /// </summary>
        /// <param name="propertyName">The name of the property that has changed</param>
        [Obsolete("NotifyPropertyChanged is deprecated, please use OnPropertyChanged instead")]
        protected virtual void NotifyPropertyChanged([CallerMemberName]string propertyName = null)
        {
            // Both deprecated overloads send the event through the same handler-copy path as
            // OnPropertyChanged.
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises change notification event
        /// </summary>
        /// <typeparam name="T">Type of the property that has changed</typeparam>
        /// <param name="propertyExpression">Expression representing the property that has changed</param>
        [Obsolete("NotifyPropertyChanged is deprecated, please use OnPropertyChanged instead")]
        protected virtual void NotifyPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var propertyName = GetPropertyName(propertyExpression);
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises change notification event
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Sets the value of a property and raises change notification event
        /// </summary>
        /// <typeparam name="T">Type of the property</typeparam>
        /// <param name="storage">Reference to the property</param>
        /// <param name="value">New value for the property</param>
        /// <param name="propertyExpression">Expression representing the property</param>
        /// <returns>Boolean indicating if the value has changed</returns>
        protected bool SetProperty<T>(ref T storage, T value, Expression<Func<T>> propertyExpression)
        {
            // Throws if the expression is not a plain member access such as () => Name.
            var propertyName = GetPropertyName(propertyExpression);
            return SetProperty(ref storage, value, propertyName);
        }

        /// <summary>
        /// Sets the value of a property and raises change notification event
        /// </summary>
        /// <typeparam name="T">Type of the property</typeparam>
        /// <param name="storage">Reference to the property</param>
        /// <param name="value">New value for the property</param>
        /// <param name="propertyName">Name of the property</param>
        /// <returns>Boolean indicating if the value has changed</returns>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses the default comparer for T, so equality is decided by Equals or IEquatable
            // rather than by reference.
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            // Goes through the deprecated method, which raises the same event as
            // OnPropertyChanged.
            NotifyPropertyChanged(propertyName);

            return true;
        }

        private string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null)
            {
                throw new ArgumentNullException("propertyExpression");
            }

            if (propertyExpression.Body.NodeType != ExpressionType.MemberAccess)
            {
                throw new ArgumentException("Should be a member access lambda expression", "propertyExpression");
            }

            // For () => Title this returns "Title"; a nested access such as () => A.B returns only
            // "B".
            var memberExpression = (MemberExpression)propertyExpression.Body;
            return memberExpression.Member.Name;
        }
    }
}
