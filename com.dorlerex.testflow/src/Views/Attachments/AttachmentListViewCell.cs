/*
 * A ListView whose items bind to the attachment collection named by BaseAttachmentsViewModel and
 * are shown in variable-height rows, one TCell per item.
 */
using Ralsanex.TestFlowNG.ViewModels.Attachments;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views.Attachments
{
    class AttachmentListViewCell<TCell> : ListView
        where TCell : AttachedFileLabelCell
    {
        public AttachmentListViewCell()
        {
            HasUnevenRows = true;
            SeparatorColor = Color.LightGray;
            SetBinding (ItemsSourceProperty, new Binding(BaseAttachmentsViewModel.PropertyCollection));
            // The DataTemplate creates a new TCell for each item.
            ItemTemplate = new DataTemplate (typeof(TCell));
            BackgroundColor = Color.White;                               
        }
    }
}
