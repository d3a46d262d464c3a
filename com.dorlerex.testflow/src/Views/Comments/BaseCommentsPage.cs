/*
 * Builds a modal page for editing a comment. The page holds a picker of predefined comments, a
 * free-text editor with a length cap, and a clear action, all bound to a BaseCommentsViewModel's
 * properties and commands. The page hands its inner view to ModalPageBase. On each binding context
 * change it takes the view model's close command and, on iOS, adds the clear action as a left bar
 * button. Leaving the page first stores the comment through the view model and then runs the close
 * command.
 */
using System.Windows.Input;
using Ralsanex.TestFlowNG.ViewModels.Comments;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNG.ViewModels.Dialog;
using Ralsanex.TestFlowNGMobile.App.CustomControls;
using Ralsanex.TestFlowNGMobile.App.Views.Common;
using Ralsanex.TestFlowNGMobile.MobileResources;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views.Comments
{
    public class BaseCommentsPage : ModalPageBase
    {
        /// <summary>
        /// Body of the page, built from BaseCommentsViewModel property names; the dialog service is
        /// kept only to warn when the text limit is reached.
        /// </summary>
        private class CommentModalView : StackLayout
        {
            private readonly TestFlowDialogService _dialogService;
            private readonly EditorControl _textEditor;

            public CommentModalView(TestFlowDialogService dialogService)
            {
                _dialogService = dialogService;

                HorizontalOptions = LayoutOptions.FillAndExpand;
                VerticalOptions = LayoutOptions.FillAndExpand;
                Orientation = StackOrientation.Vertical;
                Padding = new Thickness(4);

                // Shown only when the view model says predefined comments are available; items
                // display their Comment property and the selection flows back to the view model
                // two-way.
                var predefinedCommentPicker = new Picker
                {
                    BackgroundColor = Color.White,
                    Title = ResourceTestFlowMobile.GENERAL_PREDEFINEDCOMMENT,
                    ItemDisplayBinding = new Binding("Comment", BindingMode.Default)
                };
                predefinedCommentPicker.SetBinding(IsVisibleProperty, BaseCommentsViewModel.PropertyIsAvailablePreComment);
                predefinedCommentPicker.SetBinding(Picker.ItemsSourceProperty, BaseCommentsViewModel.PropertyPredefinedCommentList);
                predefinedCommentPicker.SetBinding(Picker.SelectedItemProperty, BaseCommentsViewModel.PropertyJobPredefinedComment, BindingMode.TwoWay);
                Children.Add(predefinedCommentPicker);

                var editorFrame = new Frame
                {
                    HeightRequest = 100,
                    CornerRadius = 0,
                    BorderColor = Color.LightGray,
                    HasShadow = false,
                    Padding = new Thickness(1)
                };

                var textEditorScrollView = new ScrollView();

                // Lives in a scroll view inside the fixed 100-unit frame; its text is two-way
                // bound, so the length cap in the handler also applies to what the view model
                // receives.
                _textEditor = new EditorControl
                {
                    FontSize = 15,
                    Keyboard = Keyboard.Text,
                    BackgroundColor = Color.White
                };
                _textEditor.SetBinding(EditorControl.PlaceholderProperty, BaseCommentsViewModel.PropertyCommentPlaceHolder, BindingMode.Default);
                _textEditor.SetBinding(Editor.TextProperty, BaseCommentsViewModel.PropertyFreeTextComment, BindingMode.TwoWay);
                _textEditor.TextChanged += TextEditor_TextChanged;

                textEditorScrollView.Content = _textEditor;
                editorFrame.Content = textEditorScrollView;

                Children.Add(editorFrame);

                // Android shows the clear button inside the view body; iOS gets it as a left bar
                // button from OnBindingContextChanged instead, and other platforms get neither.
                if (Device.RuntimePlatform == Device.Android)
                {
                    var clearBtn = new Button
                    {
                        VerticalOptions = LayoutOptions.Start,
                        HorizontalOptions = LayoutOptions.End,
                        BackgroundColor = Color.FromHex("#2b67a3"),
                        Text = ResourceTestFlowMobile.COMMENT_CLEAR,
                        FontAttributes = FontAttributes.Bold,
                        TextColor = Color.White
                    };
                    clearBtn.SetBinding(Button.CommandProperty, BaseCommentsViewModel.PropertyResetCommand);
                    Children.Add(clearBtn);
                }
            }

            /// <summary>
            /// Past 256 characters the handler unsubscribes itself, restores the previous text
            /// silently, re-subscribes, and sets the first 255 characters of the too-long text. It
            /// then shows the max-length dialog and refocuses the editor. That last assignment
            /// fires this handler again, but at 255 characters the check fails, so it does not
            /// loop. For example, pasting up to 300 characters leaves the first 255.
            /// </summary>
            void TextEditor_TextChanged(object sender, TextChangedEventArgs e)
            {
                if (_textEditor.Text?.Length > 256)
                {
                    var oldText = _textEditor.Text;
                    _textEditor.TextChanged -= TextEditor_TextChanged;
                    _textEditor.Text = e.OldTextValue;
                    _textEditor.TextChanged += TextEditor_TextChanged;
                    oldText = oldText.Substring(0, 255);
                    _textEditor.Text = oldText;
                    _dialogService.ShowDialog(DialogMessage.MaxCommentLength);
                    _textEditor.Focus();
                }
            }
        }

        public BaseCommentsPage(TestFlowDialogService dialogService, string title) :
          base(new CommentModalView(dialogService), title, true, CustomNavigationPage.AlternateBarColor, Color.White, Color.White)
        {
        }

        /// <summary>
        /// Re-reads the view model on every binding context change so the close and reset commands
        /// follow the current model; a cleared or foreign context detaches both.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var viewModel = BindingContext as BaseCommentsViewModel;

            if (viewModel != null)
            {
                CloseCommand = viewModel.CloseCommand;

                if (Device.RuntimePlatform == Device.iOS)
                {
                    AddLeftButton(viewModel.ResetCommand, ResourceTestFlowMobile.COMMENT_CLEAR, null);
                }
            }
            else
            {
                CloseCommand = null;
                // LeftButton exists only when it was added, so it is checked before use.
                if (LeftButton != null)
                    LeftButton.Command = null;
            }
        }

        /// <summary>
        /// Always allows going back, but first asks the view model to store the edited comment;
        /// with no view model it just returns true.
        /// </summary>
        public override bool CanGoBack()
        {
            var viewModel = BindingContext as BaseCommentsViewModel;
            viewModel?.UpdateComment();
            return true;
        }

        /// <summary>
        /// Runs the close command taken from the view model, or does nothing while none is set.
        /// </summary>
        public override void GoBack()
        {
            CloseCommand?.Execute(null);
        }
    }

    public class JobCommentsPage : BaseCommentsPage
    {

        public JobCommentsPage(TestFlowDialogService dialogService) : base(dialogService, ResourceTestFlowMobile.JOB_COMMENT)
        {
        }
    }

    public class TestCommentsPage : BaseCommentsPage
    {
        public TestCommentsPage(TestFlowDialogService dialogService) : base(dialogService, ResourceTestFlowMobile.TEST_COMMENT)
        {
        }
    }
}
