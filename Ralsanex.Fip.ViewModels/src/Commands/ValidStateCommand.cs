/*
 * Base for bindable commands: Text and Enabled raise property changes through NotifierObject, and
 * a change of Enabled also raises CanExecuteChanged so bound controls query CanExecute again,
 * which returns Enabled. Execute does nothing here and is meant to be overridden.
 */
using System;
using System.Windows.Input;
using Ralsanex.Mvvm;

namespace Ralsanex.Fip.ViewModels.Commands
{
    /// <summary>
    /// A command with a text and an Enabled flag that views bind to; it runs only while enabled.
    /// </summary>
    public class ValidStateCommand : NotifierObject, ICommand
    {
        public static readonly string PropertyText = nameof(Text);
        public static readonly string PropertyEnabled = nameof(Enabled);

        private string _text;
        /// <summary>
        /// Commands start enabled until a subclass or caller turns them off.
        /// </summary>
        private bool _enabled = true;

        public event EventHandler CanExecuteChanged;

        public string Text
        {
            get { return _text; }
            set { ChangeProperty(PropertyText, value, ref _text); }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                // The early return skips both events for an unchanged value, so CanExecuteChanged
                // fires only on a real change.
                if (_enabled == value)
                    return;

                ChangeProperty(PropertyEnabled, value, ref _enabled);
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool CanExecute(object parameter)
        {
            return Enabled;
        }

        public virtual void Execute(object parameter)
        {
        }
    }
}
