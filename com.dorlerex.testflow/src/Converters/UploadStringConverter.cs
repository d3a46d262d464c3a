/*
 * Gives the BoolConverter base the localized uploading text first and the offline-uploading text
 * second.
 */
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    public class UploadStringConverter : BoolConverter<string>
    {
        public UploadStringConverter() : base(ResourceTestFlowMobile.GENERAL_UPLOADING, ResourceTestFlowMobile.GENERAL_UPLOADING_OFFLINE)
        { }
    }
}
