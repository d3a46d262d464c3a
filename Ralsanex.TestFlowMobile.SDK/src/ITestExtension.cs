namespace Ralsanex.TestFlowMobile.SDK
{
    using System.Collections.Generic;

    /// <summary>
    /// An interface implemented by every extension.
    /// </summary>
    public interface ITestExtension
    {
        /// <summary>
        /// Gets the name of the extension.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the required permissions for this extension to run.
        /// </summary>
        ExtensionPermission[] Permissions { get; }

        /// <summary>
        /// Gets the list of supported features.
        /// </summary>
        IList<SupportedFeature> SupportedFeatures { get; }

        /// <summary>
        /// Gets a list of supported test types.
        /// </summary>
        IList<TestType> SupportedTestTypes { get; }

        /// <summary>
        /// Gets the test view control.
        /// </summary>
        /// <returns>The test view control.</returns>
        ITestFlowTestView GetTestView();

        /// <summary>
        /// Gets the tool view control.
        /// </summary>
        /// <returns>The tool view control.</returns>
        ITestFlowToolView GetToolView();
    }
}
