/*
 * Lists the three login modes: Local, Online and Offline.
 */
namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    public enum LoginMode
    {
        Local,
        Online,
        Offline
    }
}
