/*
 * Lists the templates of a TemplateListViewModel, one TestLinkCell per TemplateViewModel, with the
 * list's height bound to the model's Height. Picking a row first calls ResetTestTypes on the list
 * model and then marks the picked template as selected. Each cell binds IsSelected two-way, and
 * through IsEditable it is disabled and given a different text color.
 */
namespace Ralsanex.TestFlowNGMobile.App.Views.Create;

using Ralsanex.TestFlowNG.ViewModels.Create;
using Xamarin.Forms;

internal class TemplateSelectionView : ListView
{
    internal TemplateSelectionView()
    {
        HasUnevenRows = true;
        SeparatorColor = Color.LightGray;
        RowHeight = 44;
        SetBinding(ItemsSourceProperty, new Binding(nameof(TemplateListViewModel.TemplateList)));
        SetBinding(HeightRequestProperty, new Binding(nameof(TemplateListViewModel.Height)));

        ItemTemplate = new DataTemplate(typeof(TestLinkCell));
        BackgroundColor = Color.Transparent;
        ItemSelected += this.SelectedTemplate;
    }

    private void SelectedTemplate(object sender, SelectedItemChangedEventArgs args)
    {
        // ItemSelected also fires with a null item when the selection is cleared; those events are
        // ignored.
        if (args.SelectedItem == null)
        {
            return;
        }

        var viewModel = (TemplateListViewModel)this.BindingContext;
        // The reset runs before the picked template's IsSelected is set, so that template ends up
        // selected whatever the reset changed.
        viewModel.ResetTestTypes();

        var template = (TemplateViewModel)args.SelectedItem;
        template.IsSelected = true;
    }

    internal class TestLinkCell : BaseViewCell
    {
        public TestLinkCell()
        {
            var templateName = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 5, 0, 5),
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 16
            };
            templateName.SetBinding(Label.TextProperty, nameof(TemplateViewModel.TemplateName), BindingMode.TwoWay);
            // EnabledDisabledColorConverter turns the IsEditable flag into the label's text color.
            templateName.SetBinding(
                Label.TextColorProperty,
                nameof(TemplateViewModel.IsEditable),
                converter: new Converters.EnabledDisabledColorConverter());

            var cellWrapper = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.White,
                Children = { templateName }
            };

            this.SetBinding(IsSelectedProperty, nameof(TemplateViewModel.IsSelected), BindingMode.TwoWay);
            // A template that is not editable disables its cell.
            this.SetBinding(IsEnabledProperty, nameof(TemplateViewModel.IsEditable));
            View = cellWrapper;
        }
    }
}
