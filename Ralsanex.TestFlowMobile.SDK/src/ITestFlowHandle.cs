namespace Ralsanex.TestFlowMobile.SDK
{
    /// <summary>
    /// An interface implemented by TestFlow and exposed to extensions.
    /// </summary>
    public interface ITestFlowHandle
    {
        /// <summary>
        /// Gets the TestFlow authentication token.
        /// </summary>
        string TestFlowAuthenticationToken { get; }

        /// <summary>
        /// Gets the FMS authentication token if a user is known by TestFlow. Otherwise, it is null.
        /// </summary>
        string FmsAuthenticationToken { get; }

        /// <summary>
        /// Requests information such as Azure web service connection string.
        /// </summary>
        /// <param name="information">The type of requested information.</param>
        /// <returns>The requested information.</returns>
        string GetTestFlowInformation(TestFlowInformation information);
    }
}
