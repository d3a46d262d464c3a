using System;
using Alnerix.Plugin.Mobile.TestFlow;
using Ralsanex.Mvvm;
#if PLUGIN_OPM
using Ralsanex.TestFlow.Plugin.Opm;
#endif
using Ralsanex.TestFlowMobile.SDK;
using Ralsanex.TestFlowNGMobile.BusinessLogic;

namespace Ralsanex.TestFlowNGMobile.App.Services
{
    /// <summary>
    /// Creates the known test extensions and adds them to the container.
    /// </summary>
    internal class TestExtensionService
    {
        public TestExtensionContainer TestExtensionContainer { get; private set; }
        /// <summary>
        /// Each type needs a public parameterless constructor for Activator.CreateInstance.
        /// </summary>
        private readonly Type[] _supportedTestExtensions = new[]
        {
            typeof (FIPTestExtension),
#if PLUGIN_OLX
            typeof (TestFlow.Plugin.OLX.OLXTestExtension),
#endif
#if PLUGIN_OPM
            typeof(OpmTestExtension)
#endif
        };
        public TestExtensionService(TestExtensionContainer testExtensionContainer)
        {
            TestExtensionContainer = testExtensionContainer;
        }

        public void FindTestExtension()
        {
            foreach (var testExtensionToFind in _supportedTestExtensions)
            {
                // A failure in one extension is logged and skipped so the others still load.
                try
                {
                    var extension = (ITestExtension)Activator.CreateInstance(testExtensionToFind);
                    TestExtensionContainer.AddTestExtension(extension);
                }
                catch (Exception exception)
                {
                    Log.LogError(this, exception);
                }
            }
        }
    }
}
