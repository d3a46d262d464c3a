/*
 * Defines a radio-button view that holds bindable Checked and Text values plus plain Id and
 * TextMaxCharacterDisplay numbers, and draws nothing itself.
 */
using System;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Controls
{
    public class CustomRadioButton : View
    {
        public EventHandler CheckedChanged;

        public static readonly BindableProperty CheckedProperty = BindableProperty.Create<CustomRadioButton, bool>(p => p.Checked, default(bool), BindingMode.OneWay);
        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set
            {
                SetValue(CheckedProperty, value);
                // Fires only through this setter, even when the value is unchanged, and passes
                // null args; changes that reach CheckedProperty through a binding or a direct
                // SetValue do not raise it.
                CheckedChanged?.Invoke(this, null);
            }
        }

        public static readonly BindableProperty TextProperty = BindableProperty.Create<CustomRadioButton, string>(p => p.Text, string.Empty, BindingMode.OneWay);
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public int Id { get; set; }

        public int TextMaxCharacterDisplay { get; set; }
    }
}
