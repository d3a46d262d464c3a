/*
 * Static device size shared across the app; both values stay zero until assigned.
 */
namespace Ralsanex.TestFlowNGMobile.App.Sharing
{
    public class GlobalDeviceInfo
    {
        public static int WidthOfDevice { get; set; }
        public static int HeightOfDevice { get; set; }
    }
}
