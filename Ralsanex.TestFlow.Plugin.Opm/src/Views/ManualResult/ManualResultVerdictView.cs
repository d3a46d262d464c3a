/*
 * Shows the verdict step as a white stack 130 units tall holding a list bound to
 * ManualResultVerdictList. Tapping a row that is not already selected resets the verdicts, sets
 * the tapped verdict on the view model and marks the row selected. On Android each row also has a
 * radio button. When it becomes checked, its ClassId string sets the verdict through the list's
 * binding context, and this path does not call ResetVerdict. On iOS a row shows only an image and
 * a label and relies on taps.
 */
using System;
using Ralsanex.Opm.Core;
using Ralsanex.TestFlow.Plugin.Opm.Views.Converter;
using Ralsanex.TestFlow.Plugin.Opm.ViewModels.ManualResult;
using Ralsanex.TestFlow.Plugin.Opm.Model;
using Ralsanex.TestFlow.Plugin.Opm.Resources;
using Ralsanex.TestFlow.Plugin.Opm.Views.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;
using TypeConverter = System.ComponentModel.TypeConverterAttribute;

namespace Ralsanex.TestFlow.Plugin.Opm.Views.ManualResult
{
    public class ManualResultVerdictView : ContentView
    {
        public ManualResultVerdictView()
        {
            ResultVerdictListView resultVerdictListView = new ResultVerdictListView();
            StackLayout stackLayout = new StackLayout
            {
                BackgroundColor = Color.White,
                HeightRequest = 130
            };

            if (Device.RuntimePlatform == Device.iOS)
            {
                // The top margin is set on the view itself, not the stack, and only on iOS.
                Margin = new Thickness(0, 20, 0, 00);
            }

            stackLayout.VerticalOptions = LayoutOptions.Start;
            stackLayout.Children.Add(resultVerdictListView);
            Content = stackLayout;
        }
    }


    public class ResultVerdictListView : ListView
    {
        /// <summary>
        /// Taken from the binding context, which the list inherits from the verdict view; the tap
        /// handler calls it without a null check.
        /// </summary>
        private ManualResultVerdictViewModel manualResultVerdictViewModel;

        public ResultVerdictListView()
        {
            // HasUnevenRows is false, so every row uses the same height.
            HasUnevenRows = false;
            SeparatorColor = Color.LightGray;
            BackgroundColor = Color.Transparent;
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;
            Footer = new Label();
            // The binding path is resolved against the inherited ManualResultVerdictViewModel
            // context.
            SetBinding(ItemsSourceProperty, new Binding("ManualResultVerdictList"));
            ItemTemplate = new DataTemplate(typeof(ResultVerdictCell));
            ItemTapped += ResultVerdictListView_ItemTapped;
        }

        /// <summary>
        /// Ignores items that are not verdict rows and rows already selected. Otherwise it calls
        /// ResetVerdict before SetVerdict, then sets IsSelected on the row, and the cell's two-way
        /// binding picks that up.
        /// </summary>
        private void ResultVerdictListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ManualResultVerdictListModel manualResultVerdictListModel = e.Item as ManualResultVerdictListModel;
            if (manualResultVerdictListModel != null && !manualResultVerdictListModel.IsSelected)
            {
                manualResultVerdictViewModel.ResetVerdict();
                manualResultVerdictViewModel.SetVerdict(manualResultVerdictListModel.Verdict);
                manualResultVerdictListModel.IsSelected = true;
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            manualResultVerdictViewModel = BindingContext as ManualResultVerdictViewModel;
        }

        internal class ResultVerdictCell : BaseViewCell
        {
            public ResultVerdictCell()
            {
                // A fixed 30 by 30 size keeps the icon the same size in every row.
                var image = new Image()
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HeightRequest = 30,
                    WidthRequest = 30
                };

                // The icon comes from the row model's ImageName.
                image.SetBinding(Image.SourceProperty, new Binding("ImageName"));

                var label = new Label()
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(10, 0, 0, 0),
                    LineBreakMode = LineBreakMode.TailTruncation,
                    FontSize = 15
                };
                
                // The label shows the row's Verdict converted to text by
                // ManualResultVerdictConverter.
                label.SetBinding(Label.TextProperty, new Binding("Verdict", BindingMode.TwoWay, converter: new ManualResultVerdictConverter()));
                SetBinding(IsSelectedProperty, new Binding("IsSelected", BindingMode.TwoWay));
                var grid = new Grid();
                grid.BackgroundColor = Color.White;
                // Android rows use three columns (radio button sized to fit, 40-wide image, label
                // filling the rest); other platforms drop the radio button and use 15 units of
                // left padding.
                if (Device.RuntimePlatform == Device.Android)
                {
                    grid.Padding = new Thickness(10, 0, 0, 0);
                    var customRadioButton = new CustomRadioButton();
                    // ClassId carries the verdict's string form so that OnCheckedChanged can map
                    // it back to a TestVerdict.
                    customRadioButton.SetBinding(ClassIdProperty, "Verdict");
                    // Checked is bound two-way to IsSelected, so the radio button and the row's
                    // selection flag follow each other.
                    customRadioButton.SetBinding(CustomRadioButton.CheckedProperty, new Binding("IsSelected", BindingMode.TwoWay));
                    customRadioButton.CheckedChanged += OnCheckedChanged;

                    grid.ColumnDefinitions = new ColumnDefinitionCollection()
                    {
                        new ColumnDefinition {Width = GridLength.Auto},
                        new ColumnDefinition {Width = 40},
                        new ColumnDefinition {Width = GridLength.Star}
                    };
                    grid.Children.Add(customRadioButton, 0, 0);
                    grid.Children.Add(image, 1, 0);
                    grid.Children.Add(label, 2, 0);
                }
                else
                {
                    grid.ColumnDefinitions = new ColumnDefinitionCollection()
                    {
                        new ColumnDefinition {Width = 40},
                        new ColumnDefinition {Width = GridLength.Star}
                    };
                    grid.Padding = new Thickness(15, 0, 0, 0);
                    grid.Children.Add(image, 0, 0);
                    grid.Children.Add(label, 1, 0);
                }

                View = grid;
            }

            /// <summary>
            /// Reacts only when the radio button becomes checked. The view model comes from the
            /// parent list's binding context, and the cast throws if that context is not a
            /// ManualResultVerdictViewModel. A ClassId of "Pass" sets Pass and "None" sets None;
            /// any other string, such as "Fail", sets Fail.
            /// </summary>
            void OnCheckedChanged(object sender, EventArgs e)
            {
                var radio = sender as CustomRadioButton;
                if (radio != null && radio.Checked)
                {

                    ManualResultVerdictViewModel mr = (ManualResultVerdictViewModel)this.Parent.BindingContext;


                    string currentId = radio.ClassId;
                    if(currentId == TestVerdict.Pass.ToString())
                    {
                        mr.SetVerdict(TestVerdict.Pass);
                    }
                    else if (currentId == TestVerdict.None.ToString())
                    {
                        mr.SetVerdict(TestVerdict.None);
                    }
                    else
                    {
                        mr.SetVerdict(TestVerdict.Fail);
                    }
                }
            }
        }
    }
}
