/*
 * Hides the dividers of the Android ListView behind a BaseCustomTableView and gives the list a
 * CustomTableViewModelRenderer as its adapter.
 */
using Android.Content;
using Android.Graphics;
using Ralsanex.Mvvm;
using Xamarin.Forms.Platform.Android;
using ListView = Android.Widget.ListView;

namespace Ralsanex.TestFlowNGMobile.App.CustomControlRenderer
{
    public class CustomTableViewRenderer : TableViewRenderer
    {
        public CustomTableViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.TableView> e)
        {
            base.OnElementChanged(e);
            
            if (Control == null)
                return;

            // Every TableView using this renderer must be a BaseCustomTableView, or this cast
            // throws InvalidCastException.
            var baseTable = (BaseCustomTableView)e.NewElement;
            ListView androidListView = Control;

            if (baseTable.SeparatorVisible == Xamarin.Forms.SeparatorVisibility.None)
            {
                if (androidListView != null)
                {

                    if (androidListView.Divider != null)
                    {
                        // ToAndroid turns the Forms color into the Android color int that SetTint
                        // expects.
                        int color = Xamarin.Forms.Color.Transparent.ToAndroid();
                        androidListView.Divider.SetTint(color);
                    }

                    androidListView.SetHeaderDividersEnabled(false);
                }
            }
            
            // The adapter and the zero divider height are applied whatever the separator setting
            // is.
            androidListView.Adapter = new CustomTableViewModelRenderer(Control.Context, Control, base.Element);
            androidListView.DividerHeight = 0;
        }
    }
}
