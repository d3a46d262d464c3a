/*
 * Lets the user pick the measurement type, with a different control on each platform. iOS shows a
 * ResultTypeListView in a one-cell grid, and that list handles selection itself. Android shows a
 * radio group bound two-way to ManualResultTypeList, whose check events pass Power or Loss to the
 * view model. On other platforms no content is set. The binding context is cached as the view
 * model for the Android handler.
 */
using Ralsanex.Opm.Core;
using Ralsanex.TestFlow.Plugin.Opm.Model;
using Ralsanex.TestFlow.Plugin.Opm.Resources;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.ManualResult;
using Ralsanex.TestFlow.Plugin.Opm.Views.Converter;
using Ralsanex.TestFlow.Plugin.Opm.Views.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using TypeConverter = System.ComponentModel.TypeConverterAttribute;
using OpmResources = Ralsanex.TestFlow.Plugin.Opm.Resources.Resources;
using Xamarin.Forms.Internals;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.ManualResult
{
    public class ManualResultTypeView : ContentView
    {
        /// <summary>
        /// Set from the binding context; it stays null until that context is a
        /// ManualResultTypeViewModel, and the Android handler calls into it.
        /// </summary>
        private ManualResultTypeViewModel viewModel;

        public ManualResultTypeView() {
            // Platforms other than iOS and Android match neither branch and leave Content unset.
            if (Device.RuntimePlatform == Device.iOS) {
                var iosContent = new Grid {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    IsVisible = true,
                    BackgroundColor = Color.FromHex("#f2f2f7"),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = GridLength.Star},
                    },
                    RowDefinitions =
                    {
                        new RowDefinition {Height = GridLength.Auto}
                    },
                    Padding = new Thickness(0, 20, 0, 0)
                };

                var resultList = new ResultTypeListView
                {
                    IsVisible = true
                };
                // A single Auto row means the grid's height follows the list's own height.
                iosContent.Children.Add(resultList, 0, 0);

                Content = iosContent;
            }
            else if(Device.RuntimePlatform == Device.Android)
            {
                var resultTypeRadioGroup = new BindableRadioGroup<ManualResultTypeListModel>(0);
                resultTypeRadioGroup.SetBinding(BindableRadioGroup<ManualResultTypeListModel>.ItemsSourceProperty,
                    "ManualResultTypeList", BindingMode.TwoWay);
                // Only the Android path wires this handler; the iOS list applies the selection in
                // its own tap handler.
                resultTypeRadioGroup.CheckedChanged += ResultTypeRadioGroup_CheckedChanged;
                
                var resultStackLayout = new StackLayout
                {
                    BackgroundColor = Color.Transparent,
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start
                };

                resultStackLayout.Children.Add(resultTypeRadioGroup);
                    
                resultTypeRadioGroup.Padding = new Thickness(10, 0, 0, 0);

                Content = resultStackLayout;
            }
        }

        /// <summary>
        /// Acts only for a CustomRadioButton whose Id is not -1. The type is chosen by comparing
        /// the button text with the localized Power and Loss resource strings, so any other text is
        /// ignored. The int argument is not used.
        /// </summary>
        private void ResultTypeRadioGroup_CheckedChanged(object sender, int e)
        {
            if (sender is CustomRadioButton customRadioButton && customRadioButton.Id != -1)
            {
                if (customRadioButton.Text == OpmResources.ManualResultPower)
                {
                    viewModel.SetManualResultType(MeasurementType.Power);
                }
                else if (customRadioButton.Text == OpmResources.ManualResultLoss)
                {
                    viewModel.SetManualResultType(MeasurementType.Loss);
                }
            }
        }

        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();

            // The as-cast yields null for any other context type.
            viewModel =  BindingContext as ManualResultTypeViewModel;
        }
    }
}
