namespace Ralsanex.TestFlowMobile.SDK
{
    /// <summary>
    /// An interface implemented by TestFlow and exposed to tool extensions.
    /// </summary>
    public interface ITestFlowToolHandle : ITestFlowViewHandle
    {
    }
}
