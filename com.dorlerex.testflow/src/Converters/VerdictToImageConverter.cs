/*
 * Chooses a status icon for a whole TestItemViewModel. A running test shows the animated
 * in-progress image; otherwise the verdict selects the done, pass, fail or not-done image.
 * Anything that is not a TestItemViewModel gets the not-done image, and converting back returns
 * the input unchanged.
 */
using System;
using System.Globalization;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowNG.ViewModels.Tests;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    public class VerdictToImageConverter : IValueConverter
    {
        const string FailImage = "ic_tfm_fail.png";
        const string PassImage = "ic_tfm_pass_icon.png";
        const string DoneImage = "ic_tfm_done.png";
        const string NotDoneImage = "ic_tfm_not_done.png";
        const string InProgressImage = "ic_tfm_InProgress_Ani.gif";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is TestItemViewModel model)
            {
                // InProgress is checked before the verdict, so a running test with a stored Failed
                // verdict still shows the animation.
                if (model.InProgress)
                {
                    return InProgressImage;
                }
                else
                {
                    switch (model.Verdict)
                    {
                        // Done: a two-state task's Success, the picker's Done (ToBeVerified).
                        case TestVerdict.Success:
                        case TestVerdict.ToBeVerified:
                            return DoneImage;
                        case TestVerdict.Passed:
                            return PassImage;
                        case TestVerdict.Failed:
                            return FailImage;
                        // Every verdict not listed above shows the not-done image.
                        default:
                            return NotDoneImage;
                    }
                }
            }

            // Also covers a null binding value.
            return NotDoneImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
