/*
 * Builds the template selection body in the constructor, with one layout per platform. iOS gets a
 * grey uppercase caption above a white section that holds a TemplateSelectionView. Android gets a
 * header and a radio group bound to TemplateList from the inherited binding context, wrapped in a
 * scroll view. Any other platform leaves Content unset.
 */
using Rg.Plugins.Popup.Extensions;
using Ralsanex.TestFlowNG.ViewModels.Create;
using Ralsanex.TestFlowNGMobile.App.CustomControls;
using Ralsanex.TestFlowNGMobile.BusinessLogic.Services;
using Xamarin.Forms;
using Ralsanex.TestFlowNGMobile.MobileResources;
using SkiaSharp.Views.Forms;
using System;
using Ralsanex.TestFlowNGMobile.App.Resources;

namespace Ralsanex.TestFlowNGMobile.App.Views.Create
{
    public class TemplateSelectionPage : ContentView
    {
        /// <summary>
        /// Passed to the Android radio group constructor as its character display limit.
        /// </summary>
        public const int MAX_TEMPLATE_CHARACTER_DISPLAY_LENGTH = 25;

        public TemplateSelectionPage()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                // Light grey background behind the caption, with one full-width column. Three auto
                // rows are defined, and rows 0 and 1 are filled.
                var mainGrid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    IsVisible = true,
                    BackgroundColor = Xamarin.Forms.Color.FromHex("#efeff4"),
                    ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                var TemplateSelectionView = new TemplateSelectionView { IsVisible = true };


                // This branch runs only on iOS, so the caption is always uppercased here.
                string templateTitle = (Device.RuntimePlatform == Device.iOS) ? ResourceTestFlowMobile.JOB_TEMPLATE.ToUpper() : ResourceTestFlowMobile.JOB_TEMPLATE;
                var templateTitleLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions =  LayoutOptions.End,
                    BackgroundColor = Color.Transparent,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = Color.Gray,
                    Text = templateTitle,
                    FontAttributes = FontAttributes.Bold
                };

                // Padding of 10 on the left, top and bottom keeps the caption off the grey edges.
                var gridTemplateTitleLabel = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    BackgroundColor = Xamarin.Forms.Color.Transparent,
                    Padding = new Thickness(10, 10, 0, 10),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    Children =
                    { 
                        templateTitleLabel, 
                    }
                };

                // White strip holding the selection view, set against the grey grid background.
                var gridForBoxView = new StackLayout 
                { 
                    Orientation = StackOrientation.Vertical, 
                    HorizontalOptions = LayoutOptions.FillAndExpand, 
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.White,
                    Children =
                        {
                            TemplateSelectionView
                        }
                };

                mainGrid.Children.Add(gridTemplateTitleLabel, 0, 0);
                mainGrid.Children.Add(gridForBoxView, 0, 1);

                Content = mainGrid;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                // Uses the app's main foreground color rather than the grey caption used on iOS.
                var header = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.End,
                    BackgroundColor = Color.Transparent,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    TextColor = TestFlowNgMobileApplication.MainForegroundColor(),
                    Text = ResourceTestFlowMobile.JOB_TEMPLATE,
                    FontSize = 16,
                    FontAttributes = FontAttributes.Bold
                };

                var templateRespository = new BindableRadioGroup<TemplateViewModel>(MAX_TEMPLATE_CHARACTER_DISPLAY_LENGTH);
                // Two-way binding on the TemplateList path of whatever binding context this view
                // receives, such as the view model assigned by the hosting page.
                templateRespository.SetBinding(BindableRadioGroup<TemplateViewModel>.ItemsSourceProperty, "TemplateList", BindingMode.TwoWay);

                var labelForm = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Start,
                    BackgroundColor = Color.Transparent,
                    Padding = new Thickness(10, 5, 0, 10),
                    Children =
                        {
                            header,
                            templateRespository
                        }
                };

                // The scroll view lets a long template list scroll instead of being clipped.
                Content = new ScrollView
                {
                    Content = labelForm
                };
            }
        }
    }
}
