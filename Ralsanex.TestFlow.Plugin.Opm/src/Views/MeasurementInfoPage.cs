/*
 * Builds in code a page with a blue header bar holding a Done button and a title, above a
 * form-style table of four text cells. Every text and value comes from MeasurementInfoViewModel
 * through bindings, and Done runs the view model's OnDoneClicked command. CreateCell pairs a title
 * property with a value property, so each row shows a label and its bound detail.
 */
using Ralsanex.TestFlow.Plugin.Opm.ViewModels;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
    /// <summary>
    /// Modal page with the name, unit model, serial number, measurement date and calibration date
    /// of the current result; Done closes it.
    /// </summary>
    public sealed class MeasurementInfoPage : ContentPage
    {
        public MeasurementInfoPage(MeasurementInfoViewModel viewModel)
        {
            BindingContext = viewModel;
            // The page title and the header label bind to the same PageTitle property.
            this.SetBinding(TitleProperty, nameof(MeasurementInfoViewModel.PageTitle));

            var done = new Button { HorizontalOptions = LayoutOptions.Start, TextColor = Color.White, BackgroundColor = Color.Transparent };
            done.SetBinding(Button.TextProperty, nameof(MeasurementInfoViewModel.DoneText));
            done.SetBinding(Button.CommandProperty, nameof(MeasurementInfoViewModel.OnDoneClicked));
            var title = new Label { TextColor = Color.White, FontSize = 18, VerticalOptions = LayoutOptions.Center };
            title.SetBinding(Label.TextProperty, nameof(MeasurementInfoViewModel.PageTitle));

            var section = new TableSection();
            section.SetBinding(TableSectionBase.TitleProperty, nameof(MeasurementInfoViewModel.MeasurementInformation));
            // Model and serial number are shown in their plain string form, so no format is
            // passed.
            section.Add(CreateCell(nameof(MeasurementInfoViewModel.UnitModelNameTitle), nameof(MeasurementInfoViewModel.Model), null));
            section.Add(CreateCell(nameof(MeasurementInfoViewModel.UnitSerialNumberTitle), nameof(MeasurementInfoViewModel.SerialNumber), null));
            // The measurement date uses the general date-time pattern, a short date plus a short
            // time, while the calibration date below shows the short date only.
            section.Add(CreateCell(nameof(MeasurementInfoViewModel.MeasurementDateTitle), nameof(MeasurementInfoViewModel.MeasurementDate), "{0:g}"));
            section.Add(CreateCell(nameof(MeasurementInfoViewModel.CalibrationDateTitle), nameof(MeasurementInfoViewModel.CalibrationDate), "{0:d}"));

            Content = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, BackgroundColor = Color.FromHex("#0069AA"), HeightRequest = 56, Children = { done, title } },
                    new TableView { Intent = TableIntent.Form, Root = new TableRoot { section } }
                }
            };
        }

        private static TextCell CreateCell(string titlePath, string valuePath, string format)
        {
            var cell = new TextCell();
            cell.SetBinding(TextCell.TextProperty, titlePath);
            // A null format leaves the value as it is; otherwise the format is applied to the
            // bound value, so '{0:d}' gives a date text only for a date value.
            cell.SetBinding(TextCell.DetailProperty, new Binding(valuePath, stringFormat: format));
            return cell;
        }
    }
}
