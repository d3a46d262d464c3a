/*
 * Extends the mock job layout with three horizontal button rows and a status label, each bound by
 * property name to a MockTestJobViewModel command or text, for stepping through tests and setting
 * their state by hand.
 */
using Ralsanex.TestFlowNGMobile.MobileResources;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.TestExtensions
{
    class MockTestJobView : MockBaseJobView
    {
        public MockTestJobView()
        {
            var goPrevAndNext = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal };

            // These bindings name only a path, so they resolve against whatever BindingContext
            // this view receives.
            var goPrev = new Button { Text = "Previous Test" };
            goPrev.SetBinding(Button.CommandProperty, MockTestJobViewModel.PropertyGoToPreviousTestCommand);
            goPrevAndNext.Children.Add(goPrev);

            var goNext = new Button { Text = "Next Test" };
            goNext.SetBinding(Button.CommandProperty, MockTestJobViewModel.PropertyGoToNextTestCommand);
            goPrevAndNext.Children.Add(goNext);

            var iterate = new Button { Text = "Iterate Tests" };
            iterate.SetBinding(Button.CommandProperty, MockTestJobViewModel.PropertyIterateTestsCommand);
            goPrevAndNext.Children.Add(iterate);

            // Verdict row: the pass and fail labels come from the ResourceTestFlowMobile
            // resources, while NA is a literal.
            var passFlukeAndNa = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal };

            var flukePass = new Button { Text = ResourceTestFlowMobile.PASS_TEST };
            flukePass.SetBinding(Button.CommandProperty, MockTestJobViewModel.PropertySetTestPassCommand);
            passFlukeAndNa.Children.Add(flukePass);

            var fluke = new Button { Text = ResourceTestFlowMobile.FAIL_TEST };
            fluke.SetBinding(Button.CommandProperty, MockTestJobViewModel.PropertySetTestFailCommand);
            passFlukeAndNa.Children.Add(fluke);

            var na = new Button { Text = "NA" };
            na.SetBinding(Button.CommandProperty, MockTestJobViewModel.PropertySetTestUnknownCommand);
            passFlukeAndNa.Children.Add(na);

            // Status row with buttons for the in-progress and aborted commands and for an
            // attention request.
            var progressAbortAndAttention = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal };

            var progress = new Button { Text = "In Progress" };
            progress.SetBinding(Button.CommandProperty, MockTestJobViewModel.PropertySetTestInProgressCommand);
            progressAbortAndAttention.Children.Add(progress);

            var abort = new Button { Text = "Aborted" };
            abort.SetBinding(Button.CommandProperty, MockTestJobViewModel.PropertySetTestAbortedCommand);
            progressAbortAndAttention.Children.Add(abort);

            var attention = new Button { Text = "Attention" };
            attention.SetBinding(Button.CommandProperty, MockTestJobViewModel.PropertySetAttentionRequestCommand);
            progressAbortAndAttention.Children.Add(attention);

            // MaxLines 2 truncates longer processing text to two lines.
            var processingText = new Label { MaxLines = 2 };
            processingText.SetBinding(Label.TextProperty, MockTestJobViewModel.PropertyProcessingText);

            // The base constructor has already run, so the stack holds title, Change View and
            // list; inserting at 1 to 4 gives title, prev/next row, verdict row, status row,
            // processing text, Change View, list.
            MainStackLayout.Children.Insert(1, goPrevAndNext);
            MainStackLayout.Children.Insert(2, passFlukeAndNa);
            MainStackLayout.Children.Insert(3, progressAbortAndAttention);
            // Index 4 is valid only because three rows were inserted first; reordering these calls
            // would shift positions, or throw when an index exceeds the child count.
            MainStackLayout.Children.Insert(4, processingText);
        }
    }
}
