/*
 * Gives the BoolConverter base the localized online text first and the offline text second.
 */
using Ralsanex.TestFlowNGMobile.MobileResources;

namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    public class OnlineStringConverter : BoolConverter<string>
    {
        public OnlineStringConverter() : base(ResourceTestFlowMobile.NETWORK_ONLINE, ResourceTestFlowMobile.NETWORK_OFFLINE)
        { }
    }
}
