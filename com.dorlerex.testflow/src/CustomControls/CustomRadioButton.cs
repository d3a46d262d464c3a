/*
 * Defines a radio-button-style view that keeps Checked and Text as bindable properties, both
 * two-way by default, plus plain Id and TextMaxCharacterDisplay values, with no layout or drawing
 * of its own.
 */
using System;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    public class CustomRadioButton : View
    {
        public static readonly BindableProperty CheckedProperty =
            BindableProperty.Create<CustomRadioButton, bool>(p => p.Checked, false, BindingMode.TwoWay);

		public bool Checked
		{
            get { return (bool)GetValue(CheckedProperty); }
			set 
			{ 
                SetValue(CheckedProperty, value); 
                // Raised only when Checked is assigned through this property; a binding writes
                // through SetValue directly and skips this notification.
                if (CheckedChanged != null)
                {
                    CheckedChanged(this, null);
                }
			}
		}
        public EventHandler CheckedChanged;
        

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create<CustomRadioButton, string>(p => p.Text, string.Empty, BindingMode.TwoWay);

		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}
        public int Id { get; set; }
        public int TextMaxCharacterDisplay { get; set; }
    }
}
