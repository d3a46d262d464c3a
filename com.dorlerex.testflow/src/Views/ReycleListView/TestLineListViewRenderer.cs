using System.ComponentModel;
using Android.Content;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNGMobile.App.Views;
using Ralsanex.TestFlowNGMobile.App.Views.ReycleListView;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TestLineListView), typeof(TestLineListViewRenderer))]

namespace Ralsanex.TestFlowNGMobile.App.Views.ReycleListView
{
    /// <summary>
    /// The Android renderer of the job's test lines: an AndroidRecycleListView whose adapter makes
    /// the rows from the list's item template over the lines view model (IRecycleView), so a long
    /// press on a row swipes its line. New lines (another job, a line deleted) get a new adapter.
    /// </summary>
    public class TestLineListViewRenderer : ViewRenderer<TestLineListView, AndroidRecycleListView>
    {
        public TestLineListViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TestLineListView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
                UpdateLines();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Xamarin.Forms.ListView.ItemsSourceProperty.PropertyName)
                UpdateLines();
        }

        private void UpdateLines()
        {
            var adapter = new RecycleListViewAdapter(Element.ItemTemplate, Element, Element.BindingContext as IRecycleView);
            if (Control == null)
                SetNativeControl(new AndroidRecycleListView(adapter, Context));
            else
                Control.UpdateAdapter(adapter);
        }
    }
}
