/*
 * Specializes the capture-in-progress view model for micrometric measures: the constructor only
 * forwards its arguments to the base class, and LastCaptureImage unconditionally returns null.
 */
using Xamarin.Forms;
using Ralsanex.Fip.Models.Tests;

namespace FipApp.ViewModels
{
    internal class MicrometricCaptureInProgressViewModel : CaptureInProgressViewModel
    {

        public MicrometricCaptureInProgressViewModel(FipApp.States.ApplicationStatesSubject applicationStates,Ralsanex.Fip.Models.Measures.IMeasureInfo measureInfo) : base(applicationStates, measureInfo)
        {
        }
        /// <summary>
        /// Holds the property name produced by nameof, so the string follows any rename of
        /// LastCaptureImage.
        /// </summary>
        public static readonly string PropertyLastCaptureImage = nameof(LastCaptureImage);

        public IAlnerixDrawable LastCaptureImage
        {
            get
            {
               return null;
            }
        }
    }
}
