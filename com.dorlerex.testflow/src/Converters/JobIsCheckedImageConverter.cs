/*
 * Gives the BoolConverter base a check-circle image first and an empty-circle image second.
 */
namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    public class JobIsCheckedImageConverter : BoolConverter<string>
    {
        public JobIsCheckedImageConverter() : base("ic_tfm_check_circle_cerulean.png", "ic_tfm_empty_circle_dustygray.png")
        { }
    }
}
