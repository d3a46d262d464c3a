using System;
using System.Collections.Generic;
using Ralsanex.TestFlow.Plugin.Opm.Model;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using Ralsanex.TestFlow.Plugin.Opm.Views.Converter;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.Controls
{
    /// <summary>
    /// Builds one radio button per item of ItemsSource; button ids are the item positions,
    /// starting at 0.
    /// </summary>
    public class BindableRadioGroup<T> : StackLayout where T : SelectableViewModel
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create("ItemsSource", typeof(IEnumerable<T>), typeof(BindableRadioGroup<T>), null, BindingMode.OneWay, propertyChanged: OnItemsSourceChanged);

        private readonly int textMaxCharacterDisplay;

        public BindableRadioGroup(int textMaxCharacter)
        {
            textMaxCharacterDisplay = textMaxCharacter;
        }

        /// <summary>
        /// Raised with the position of the button that became checked.
        /// </summary>
        public event EventHandler<int> CheckedChanged;

        public IEnumerable<T> ItemsSource
        {
            get { return (IEnumerable<T>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (BindableRadioGroup<T>)bindable;
            control.Children.Clear();
            if (!(newValue is IEnumerable<T> items))
            {
                return;
            }

            int index = 0;
            foreach (var item in items)
            {
                var radio = new CustomRadioButton { HeightRequest = 44, Id = index, TextMaxCharacterDisplay = control.textMaxCharacterDisplay };
                // Result types are labelled with their resource texts, as ManualResultTypeView compares them.
                radio.SetBinding(CustomRadioButton.TextProperty, item.PropertyName, converter: item is ManualResultTypeListModel ? new ManualResultTypeConverter() : null);
                radio.SetBinding(CustomRadioButton.CheckedProperty, item.PropertyIsChecked, BindingMode.TwoWay);
                radio.BindingContext = item;
                radio.CheckedChanged += control.OnCheckedChanged;
                control.Children.Add(radio);
                index++;
            }
        }

        /// <summary>
        /// Only a button that becomes checked is reported.
        /// </summary>
        private void OnCheckedChanged(object sender, EventArgs e)
        {
            if (sender is CustomRadioButton radio && radio.Checked)
            {
                CheckedChanged?.Invoke(sender, radio.Id);
            }
        }
    }
}
