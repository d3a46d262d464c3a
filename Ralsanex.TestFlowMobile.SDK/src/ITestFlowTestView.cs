namespace Ralsanex.TestFlowMobile.SDK
{
    using System.Threading.Tasks;

    /// <summary>
    /// An interface implemented by extensions in order to use test view.
    /// </summary>
    public interface ITestFlowTestView : ITestFlowView
    {
        /// <summary>
        /// Entering the test context.
        /// </summary>
        /// <param name="handle">Test handle.</param>
        /// <param name="testInfo">The test information.</param>
        /// <returns>Task awaiter.</returns>
        Task Enter(ITestFlowTestHandle handle, ITestInfo testInfo);
    }
}
