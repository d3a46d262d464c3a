/*
 * Builds one list row for an attachment: a remove icon on the left, and beside it the file name
 * above a smaller gray size line. All text and both commands come from bindings on the cell's
 * BindingContext, so the cell keeps no state of its own and shows whichever attachment item it is
 * bound to.
 */
using Ralsanex.Mvvm;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views.Attachments;

class AttachedFileLabelCell : ViewCell
{
    /// <summary>
    /// Assigned to Image.Source as a plain string, which Xamarin.Forms converts into a file image
    /// source.
    /// </summary>
    private const string REMOVE_IMAGE = "ic_tfm_list_remove.png";

    public AttachedFileLabelCell()
    {
        Label fileNameLabel = new Label
        {
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalOptions = LayoutOptions.End,
            HeightRequest = 40,
            LineBreakMode = LineBreakMode.TailTruncation,
            FontSize = 16
        };
        // Both labels use tail truncation, so a long name ends in an ellipsis instead of wrapping
        // and pushing the row past its 50 height request.
        fileNameLabel.SetBinding(Label.TextProperty, TestFlowNG.ViewModels.Attachments.AttachmentFileViewModel.PropertyFileName);

        Label fileSizeLabel = new Label
        {
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalOptions = LayoutOptions.End,
            HeightRequest = 40,
            LineBreakMode = LineBreakMode.TailTruncation,
            FontSize = 12,
            TextColor = Color.Gray
        };
        fileSizeLabel.SetBinding(Label.TextProperty, TestFlowNG.ViewModels.Attachments.AttachmentFileViewModel.PropertyFileSize);

        StackLayout rowLayout = new StackLayout
        {
            Orientation = StackOrientation.Vertical,
            HeightRequest = 50,
            Padding = new Thickness(16, 10, 10, 0),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            BackgroundColor = Color.White, //Set background color for grid row
            Children = { fileNameLabel, fileSizeLabel }
        };

        // A single tap anywhere on the text column runs the item's download command. No parameter
        // is bound here, so the command must act on its own item.
        TapGestureRecognizer downloadTapGestureRecognizer = new TapGestureRecognizer
        {
            NumberOfTapsRequired = 1
        };
        downloadTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
            TestFlowNG.ViewModels.Attachments.AttachmentFileViewModel.PropertyDownloadAttachmentCommand);
        rowLayout.GestureRecognizers.Add(downloadTapGestureRecognizer);

        // Deleting functionality
        Image deleteIconImage = new Image
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Source = REMOVE_IMAGE,
            Margin = new Thickness(8, 0, 2, 0)
        };


        TapGestureRecognizer deleteIconTapGestureRecognizer = new TapGestureRecognizer
        {
            NumberOfTapsRequired = 1
        };
        deleteIconTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, TestFlowNG.ViewModels.Attachments.AttachmentFileViewModel.PropertyDeleteAttachmentCommand);
        // Path "." binds the parameter to the binding context itself, so the delete command
        // receives the whole attachment item being removed.
        deleteIconTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".", BindingMode.Default);
        deleteIconImage.GestureRecognizers.Add(deleteIconTapGestureRecognizer);

        StackLayout deleteLayout = new StackLayout
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            BackgroundColor = Color.White,
            Children = { deleteIconImage }
        };

        // The left margin is 8 on Android23 and 4 for every other OS value.
        int marginMin = RunningDevice.Current.OsVersion == Mvvm.PlatformOS.Android23 ? 8 : 4;

        // Final layout combining all the layouts and adding margin to it
        StackLayout layout = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Color.White,
            Margin = new Thickness(marginMin, 0, 0, 0),
            Children = { deleteLayout, rowLayout }
        };

        // deleteLayout is the first child of the horizontal stack, so the icon sits left of the
        // text, and rowLayout's FillAndExpand takes the remaining width.
        View = layout;
    }
}
