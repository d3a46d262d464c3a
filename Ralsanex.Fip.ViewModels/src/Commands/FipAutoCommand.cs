/*
 * Wraps a probe setting as a bindable command: the non-generic base holds the property names, and
 * the generic class keeps a value, an apply callback and the Active, InError and Visible flags.
 * Setting Value raises its change, runs the callback, then derives InError from a false result and
 * Active from success with a non-default value. Execute, while enabled, forwards a parameter of
 * type T to Value.
 */
using System;
using System.Collections.Generic;

namespace Ralsanex.Fip.ViewModels.Commands
{
    public abstract class FipAutoCommand : ValidStateCommand
    {
        public static readonly string PropertyInError = "InError";
        public static readonly string PropertyValue = "Value";
        public static readonly string PropertyVisible = "Visible";
        public static readonly string PropertyActive = "Active";
    }

    /// <summary>
    /// A probe setting shown as a switch or a slider: setting Value sends it to the probe. Active
    /// tells whether the setting is on, InError that the probe refused it.
    /// </summary>
    public class FipAutoCommand<T> : FipAutoCommand
    {
        private readonly Func<T, bool> _apply;
        private T _value;
        private bool _active;
        private bool _inError;
        private bool _visible = true;

        public FipAutoCommand(string text, T initialValue, Func<T, bool> apply)
        {
            Text = text;
            _value = initialValue;
            // Active starts from the initial value alone, without calling apply: 0, false or null
            // counts as off.
            _active = IsOn(initialValue);
            _apply = apply;
        }

        public T Value
        {
            get { return _value; }
            set
            {
                // Setting the same value again does not call apply, so a refused value is retried
                // only after a different one has been set.
                if (EqualityComparer<T>.Default.Equals(_value, value))
                    return;

                ChangeProperty(PropertyValue, value, ref _value);
                // The callback runs after Value has changed, so a refused value stays stored with
                // InError set; example for int: 5 refused gives InError true and Active false, 5
                // accepted gives Active true, 0 accepted gives Active false.
                InError = !_apply(value);
                Active = !InError && IsOn(value);
            }
        }

        public bool Active
        {
            get { return _active; }
            private set { ChangeProperty(PropertyActive, value, ref _active); }
        }

        public bool InError
        {
            get { return _inError; }
            private set { ChangeProperty(PropertyInError, value, ref _inError); }
        }

        public bool Visible
        {
            get { return _visible; }
            set { ChangeProperty(PropertyVisible, value, ref _visible); }
        }

        public override void Execute(object parameter)
        {
            if (!Enabled)
                return;

            // A parameter of another type, or null, is ignored.
            if (parameter is T value)
                Value = value;
        }

        private static bool IsOn(T value)
        {
            return !EqualityComparer<T>.Default.Equals(value, default(T));
        }
    }
}
