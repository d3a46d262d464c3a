/*
 * Row variant for selecting jobs: the left image reflects the job's checked state, the right side
 * is an empty fixed-width image, and a tap runs the view model's select command. No long-press
 * command is supplied, so the base default of null applies.
 */
using Ralsanex.TestFlowNG.ViewModels.Jobs;
using Ralsanex.TestFlowNGMobile.App.Converters;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Views.Jobs
{
    internal class JobCellEdit : JobCellBase
    {
        public JobCellEdit() : base(CreateLeftView(), CreateRightView())
        {
        }

        private static View CreateLeftView()
        {
            var image = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            image.SetBinding(Image.SourceProperty, JobViewModel.PropertyIsChecked, converter: new JobIsCheckedImageConverter());
            return image;
        }

        /// <summary>
        /// The image has no source or binding; it only reserves 20 units of width, plus 5 of frame
        /// padding on each side, at the right edge of the row.
        /// </summary>
        private static View CreateRightView()
        {
            var image = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = true, 
                WidthRequest = 20
            };
            return image;
        }

        public override bool SupportSingleClick
        {
            get { return true; }
        }

        /// <summary>
        /// Does nothing when no job is bound or when the command refuses this view model; the view
        /// model is passed as the command parameter.
        /// </summary>
        public override void ExecuteSingleClick()
        {
            if (JobViewModel == null)
                return;
            var command = JobViewModel.SelectCommand;
            if (! command.CanExecute(JobViewModel))
                return;
            command.Execute(JobViewModel);
        }
    }
}
