/*
 * Builds a list row for one job: a framed left view, a centre column of labels and images bound to
 * the job's properties, and a framed right view, with the side views and click behaviour supplied
 * by subclasses. When the cell's binding context changes, the cell keeps a typed reference to the
 * job view model, moves its property-change subscription to the new one and installs the
 * subclass's long-press command. Several rows of the centre column hide themselves based on
 * view-model flags, so changes to those flags trigger a size update on the main thread. Long-press
 * and single-click requests raised on the row layout are forwarded back to the cell.
 */
using System.ComponentModel;
using System.Windows.Input;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.App.Converters;
using Ralsanex.TestFlowNGMobile.App.CustomControls;
using Ralsanex.TestFlowNGMobile.App.Effects;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views.Jobs
{
    /// <summary>
    /// Subclasses pass their left and right views to the base constructor and decide what a single
    /// click and a long press do; the base owns the layout, the bindings and the view-model
    /// subscription.
    /// </summary>
    internal abstract class JobCellBase : ViewCell, ILongPressedEffectView
    {
        /// <summary>
        /// Holds the current binding context when it is a JobViewModel, otherwise null; it starts
        /// null and is only reassigned in OnBindingContextChanged, so subclasses must check it
        /// before use.
        /// </summary>
        protected JobViewModel JobViewModel;

        public abstract bool SupportSingleClick { get; }
        
        public abstract void ExecuteSingleClick();
        
        /// <summary>
        /// Every binding below uses a property path resolved against the binding context that the
        /// child views inherit from the cell, so no view model is needed at construction time.
        /// </summary>
        protected JobCellBase(View leftView, View rightView)
        {
            var header = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 16,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            header.SetBinding(Label.TextProperty, JobViewModel.PropertyJobName);
            // The title colour comes from the job's category rather than from the name itself.
            header.SetBinding(Label.TextColorProperty, JobViewModel.PropertyJobCategory, converter: new JobTitleTextColorConverter());
            
            var dueDateLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.End,
                FontSize = 12
            };
            // Visibility and text both come from the due date, while colour and font attributes
            // come from the separate passed flag, so an overdue job is styled differently without
            // changing its text.
            dueDateLabel.SetBinding(VisualElement.IsVisibleProperty, JobViewModel.PropertyDueDate, converter: new DueDateVisibleConverter());            
            dueDateLabel.SetBinding(Label.TextProperty, JobViewModel.PropertyDueDate);
            dueDateLabel.SetBinding(Label.TextColorProperty, JobViewModel.PropertyDueDatePassed, converter: new DueDatePassedColorConverter());
            dueDateLabel.SetBinding(Label.FontAttributesProperty, JobViewModel.PropertyDueDatePassed, converter: new DueDatePassedFontConverter());
            
            
            var footer = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.DarkGray,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalTextAlignment = TextAlignment.Start
            };
            footer.SetBinding(Label.TextProperty, JobViewModel.PropertyAssignees);
            // Hiding the assignees changes the row height, which is why this flag is watched in
            // JobViewModelOnPropertyChanged.
            footer.SetBinding(VisualElement.IsVisibleProperty, JobViewModel.PropertyDisplayAssignees);
            
            var certLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { footer, dueDateLabel }
            };
            
            var commentLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.DarkGray,
                FontSize = 12,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            commentLabel.SetBinding(Label.TextProperty, JobViewModel.PropertyComment);
            
            var commentImage = new Image
            {
                Source = "ic_tfm_comment_alto.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = true,
                Aspect = Aspect.AspectFit,
                HeightRequest = 15,
            };

            var commentLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { commentImage, commentLabel}
            };
            // Icon and label share one layout so a single binding hides both when there is no
            // comment; this flag is also watched to re-measure the cell.
            commentLayout.SetBinding(VisualElement.IsVisibleProperty, JobViewModel.PropertyHasComment);
            
            var attachmentImage = new Image
            {
                Source = "ic_tfm_list_attachment_icon",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                HeightRequest = 15,
            };
            // Like the comment flag, this visibility change alters the row height and is watched
            // for re-measuring.
            attachmentImage.SetBinding(VisualElement.IsVisibleProperty, JobViewModel.PropertyHasAttachment);
            
            var attachmentLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { attachmentImage, commentLayout}
            };
            
            var statusView = new StatusView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent
            };
            // The status view gets the job's status object as its whole binding context, so its
            // own bindings resolve against that object rather than against the job.
            statusView.SetBinding(BindingContextProperty, JobViewModel.PropertyJobStatus);

            var infoLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { header, certLayout, attachmentLayout, statusView }
            };

            // The row layout gets a reference to this cell so the long-press effect can reach the
            // subclass overrides; the left frame pads by 10 and the right by 5.
            var centerView = new JobInfoLayout(this)
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 5, 0, 0),
                Children = { FrameIt(leftView, 10), infoLayout, FrameIt(rightView, 5)}
            };
            View = centerView;
            // Binding IsEnabled and BackgroundColor on the root view applies to the whole row, so
            // the category decides whether the row is enabled and how it is tinted.
            View.SetBinding(VisualElement.IsEnabledProperty, JobViewModel.PropertyJobCategory, converter: new JobCategoryViewEnableConverter());
            View.SetBinding(VisualElement.BackgroundColorProperty, JobViewModel.PropertyJobCategory, converter: new JobBackgroundColorConverter());
        }

        /// <summary>
        /// Wraps a side view in a borderless, transparent, shadowless frame; despite the parameter
        /// name the value is a uniform padding on all four sides, so 10 adds 20 units to both the
        /// width and the height around the content.
        /// </summary>
        protected View FrameIt(View view, int minimumWidth)
        {
            var result = new Frame
            {
                Content = view,
                BackgroundColor = Color.Transparent,
                BorderColor = Color.Transparent,
                Padding = minimumWidth,
                HasShadow = false
            };
            return result;
        }

        
        /// <summary>
        /// Order matters: the old view model is unsubscribed before the field is overwritten,
        /// otherwise a reused cell would keep reacting to a job it no longer shows, and the
        /// long-press command is fetched after the field is set so overrides see the new view
        /// model; a context that is not a JobViewModel leaves the field null.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (JobViewModel != null)
            {
                JobViewModel.PropertyChanged -= JobViewModelOnPropertyChanged;
            }

            JobViewModel = BindingContext as JobViewModel;
            LongPressedEffect.SetCommand(View, GetLongPressCommand());

            if (JobViewModel != null)
            {
                JobViewModel.PropertyChanged += JobViewModelOnPropertyChanged;
            }
        }

        /// <summary>
        /// Only the three flags that show or hide rows change the cell's height, and other changes
        /// are handled by the bindings alone; ForceUpdateSize is queued on the main thread, so it
        /// runs there even when the event is raised from another thread.
        /// </summary>
        private void JobViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == JobViewModel.PropertyDisplayAssignees || 
                e.PropertyName == JobViewModel.PropertyHasComment || 
                e.PropertyName == JobViewModel.PropertyHasAttachment)
            {
                Device.BeginInvokeOnMainThread(ForceUpdateSize);
            }
        }

        /// <summary>
        /// Long-press handling receives the current view model, or null when none is bound.
        /// </summary>
        public object GetCommandParameter()
        {
            return JobViewModel;
        }

        /// <summary>
        /// Default for rows without a long-press action.
        /// </summary>
        protected virtual ICommand GetLongPressCommand()
        {
            return null;
        }

        /// <summary>
        /// The root row view carries the long-press effect and answers the effect's interface by
        /// delegating every member to the owning cell, because the effect is attached to a view
        /// rather than to the cell.
        /// </summary>
        private class JobInfoLayout : StackLayout, ILongPressedEffectView
        {
            private readonly JobCellBase _jobCell;

            public JobInfoLayout(JobCellBase jobCell)
            {
                _jobCell = jobCell;

                var longPressedEffect = new LongPressedEffect();
                Effects.Add(longPressedEffect);
            }

            public object GetCommandParameter()
            {
                return _jobCell.GetCommandParameter();
            }

            public bool SupportSingleClick
            {
                get { return _jobCell.SupportSingleClick; }
            }

            public void ExecuteSingleClick()
            {
                _jobCell.ExecuteSingleClick();
            }
        }
    }
}
