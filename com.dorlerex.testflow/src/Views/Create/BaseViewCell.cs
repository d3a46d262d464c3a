/*
 * Base cell that adds two bindable flags, IsSelected and IsDisclosure, both false by default and
 * bound one-way unless a binding says otherwise. Cells in this folder either set IsDisclosure
 * directly or bind IsSelected two-way to their view model.
 */
namespace Ralsanex.TestFlowNGMobile.App.Views.Create;

using Xamarin.Forms;

public class BaseViewCell : ViewCell
{
    public static readonly BindableProperty IsSelectedProperty =
        BindableProperty.Create(
            "IsSelected",
            typeof(bool),
            typeof(BaseViewCell),
            false,
            BindingMode.OneWay);

    public static readonly BindableProperty IsDisclosureProperty =
        BindableProperty.Create(
            "IsDisclosure",
            typeof(bool),
            typeof(BaseViewCell),
            false,
            BindingMode.OneWay);

    public bool IsSelected
    {
        get => (bool)GetValue(IsSelectedProperty);

        set => SetValue(IsSelectedProperty, value);
    }

    public bool IsDisclosure
    {
        get => (bool)GetValue(IsDisclosureProperty);

        set => SetValue(IsDisclosureProperty, value);
    }
}
