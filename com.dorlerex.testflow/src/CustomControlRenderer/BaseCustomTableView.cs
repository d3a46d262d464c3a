using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.CustomControlRenderer
{
    /// <summary>
    /// A table whose row separators can be hidden; CustomTableViewRenderer applies the setting.
    /// </summary>
    public class BaseCustomTableView : TableView
    {
        public static readonly BindableProperty SeparatorVisibleProperty = BindableProperty.Create("SeparatorVisible", typeof(SeparatorVisibility), typeof(BaseCustomTableView), SeparatorVisibility.Default);

        public SeparatorVisibility SeparatorVisible
        {
            get { return (SeparatorVisibility)GetValue(SeparatorVisibleProperty); }
            set { SetValue(SeparatorVisibleProperty, value); }
        }
    }
}
