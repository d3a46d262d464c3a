/*
 * Row variant for the synchronisation list: the left image shows the job's sync status, and the
 * right image is a disclosure icon shown only when the job can be opened. A tap opens the job, and
 * a long press supplies the view model's check-and-edit command.
 */
using System.Windows.Input;
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.App.Converters;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views.Jobs
{
    internal class JobCellSync : JobCellBase
    {
        public JobCellSync() : base(CreateLeftView(), CreateRightView())
        {
        }

        private static View CreateLeftView()
        {
            var image = new Image
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = true
            };
            image.SetBinding(Image.SourceProperty, JobViewModel.PropertySyncStatus, converter: new SyncStatusImageConverter());
            return image;
        }

        private static View CreateRightView()
        {
            var image = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 20,
                WidthRequest = 20
            };
            image.SetBinding(VisualElement.IsVisibleProperty, JobViewModel.PropertyCanOpenJob);
            // The icon picture depends on the job's category, while its visibility depends on
            // whether the job can be opened.
            image.SetBinding(Image.SourceProperty, JobViewModel.PropertyJobCategory, converter: new JobDisclouserImageConverter());
            return image;
        }

        public override bool SupportSingleClick
        {
            get { return true; }
        }

        /// <summary>
        /// Skips silently when no job is bound or when OpenJobCommand cannot execute for this view
        /// model.
        /// </summary>
        public override void ExecuteSingleClick()
        {
            if (JobViewModel == null)
                return;
            var command = JobViewModel.OpenJobCommand;
            if (! command.CanExecute(JobViewModel))
                return;
            command.Execute(JobViewModel);
        }

        /// <summary>
        /// The base calls this after updating the view-model field, so it returns the command of
        /// the job now shown, or null when the context is not a job.
        /// </summary>
        protected override ICommand GetLongPressCommand()
        {
            if (JobViewModel == null)
                return null;
            return JobViewModel.CheckJobAndEditCommand;
        }
    }
}
