/*
 * Shows one radio button per item of a bindable item list. Assigning ItemsSource rebuilds every
 * button, binds each button's text, checked and enabled state to the item through the property
 * paths the item names, and gives each button the item's position as its Id. Checking a button
 * raises CheckedChanged with that Id, and setting SelectedIndex checks the button whose Id
 * matches. Buttons exist only after ItemsSource is set, so a SelectedIndex set before that checks
 * nothing.
 */
using System;
using System.Collections.Generic;
using Ralsanex.TestFlowNG.ViewModels.Create;
using Ralsanex.TestFlowNG.ViewModels.Settings;
using Ralsanex.TestFlowNGMobile.App.Converters;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    public class BindableRadioGroup<T> : StackLayout where T : SelectableViewModel
    {
        public static BindableProperty ItemsSourceProperty = BindableProperty.Create<BindableRadioGroup<T>, IEnumerable<T>>(o => o.ItemsSource, null, BindingMode.OneWay, null, OnItemsSourceChanged);
        public static BindableProperty SelectedIndexProperty = BindableProperty.Create<BindableRadioGroup<T>, int>(o => o.SelectedIndex, 0, BindingMode.TwoWay, null, OnSelectedIndexChanged);
        List<CustomRadioButton> radioButtons;

        /// <summary>
        /// Static, so every group of the same T shares one value. OnItemsSourceChanged gives new
        /// buttons the value passed to the most recently constructed group.
        /// </summary>
        static int textMaxCharacterDisplay;

        public BindableRadioGroup(int textMaxCharacter = 0)
        {
            radioButtons = new List<CustomRadioButton>();
            textMaxCharacterDisplay = textMaxCharacter;
        }

        public event EventHandler<int> CheckedChanged;

        public IEnumerable<T> ItemsSource
        {
            get { return ((IEnumerable<T>)GetValue(ItemsSourceProperty)); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }
        private static void OnItemsSourceChanged(BindableObject bindable, IEnumerable<T> oldvalue, IEnumerable<T> newvalue)
        {
            var control = bindable as BindableRadioGroup<T>;
            if (control == null)
            {
                return;
            }
            // Old buttons are removed from both the lookup list and the visual children, so a null
            // source leaves the group empty.
            control.radioButtons.Clear();
            control.Children.Clear();
            if (newvalue == null)
            {
                return;
            }

            int index = 0;

            foreach (var item in newvalue)
            {
                var radio = new CustomRadioButton();
                radio.HeightRequest = 44;
                //To properly show the Distance Unit as Km and Mi based on the User Selection
                if (item is DistanceUnit)
                {
                    radio.SetBinding(CustomRadioButton.TextProperty, item.PropertyName, BindingMode.TwoWay, new DistanceUnitConverter());
                }
                else
                {

                    radio.SetBinding(CustomRadioButton.TextProperty, item.PropertyName, BindingMode.TwoWay);
                }
                radio.SetBinding(CustomRadioButton.CheckedProperty, item.PropertyIsChecked, BindingMode.TwoWay);

                // The bindings above use paths relative to the item, so they resolve once the item
                // becomes the binding context.
                radio.BindingContext = item;
                // Id is the zero-based position in the source, so the third item gets Id 2.
                // SelectedIndex and CheckedChanged both use this numbering.
                radio.Id = index;
                radio.SetBinding(IsEnabledProperty, item.PropertyIsEnabled);

                radio.CheckedChanged += control.OnCheckedChanged;
                radio.TextMaxCharacterDisplay = textMaxCharacterDisplay;
                control.radioButtons.Add(radio);
                control.Children.Add(radio);
                index++;
            }
        }

        void OnCheckedChanged(object sender, EventArgs e)
        {
            var radio = sender as CustomRadioButton;
            // Unchecking is ignored, so only the newly checked button is reported. For a null
            // sender the comparison is null, which does not equal false, and the next check then
            // drops it.
            if (radio?.Checked == false)
            {
                return;
            }
            if (radio != null)
            {
                CheckedChanged?.Invoke(sender, radio.Id);
            }
        }
        private static void OnSelectedIndexChanged(BindableObject bindable, int oldvalue, int newvalue)
        {
            // A value of -1 leaves every button as it is. The loop below only sets Checked to true
            // on the matching button.
            if (newvalue == -1)
            {
                return;
            }

            var control = bindable as BindableRadioGroup<T>;
            if (control == null)
            {
                return;
            }
            foreach (var radio in control.radioButtons)
            {
                if (radio.Id == control.SelectedIndex)
                {
                    radio.Checked = true;
                }
            }
        }
    }
}
