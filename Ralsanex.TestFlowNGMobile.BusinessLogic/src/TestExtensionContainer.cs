using System;
using System.Collections.Generic;
using System.Linq;
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowMobile.SDK;
using Ralsanex.TestFlowNGMobile.BusinessLogic.SDK;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic
{
    /// <summary>
    /// Container class for ITestExtensions. This class provides some methods for controlling ITestExtensions SupportedFeatures and TestCategories.
    /// </summary>
    public sealed class TestExtensionContainer
    {
        #region Fields

        /// <summary>
        /// Holds at most one proxy per concrete extension type, in the order the extensions were
        /// added.
        /// </summary>
        private readonly List<TestExtensionProxy> _extensions;

        /// <summary>
        /// Concrete types of the extensions wrapped by the proxies in _extensions.
        /// </summary>
        private readonly HashSet<Type> _extensionTypes = new HashSet<Type>();

        #endregion

        #region Constructors

        public TestExtensionContainer()
        {
            _extensions = new List<TestExtensionProxy>();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Searches for a TestExtensionProxy that supports the passed ITestCategory
        /// </summary>
        /// <param name="testCategory"></param>
        /// <returns>TestExtensionProxy or null, if no TestExtensionProxy supporting the TestCategory was found</returns>
        private TestExtensionProxy GetTestExtensionIfSupported(ITestCategory testCategory)
        {
            // Returns the first match in insertion order, so when two extensions claim the same
            // test type the one added earlier wins.
            foreach (var testExtensionProxy in _extensions)
            {
                // Matches on the test type name against the category's Type string, an exact and
                // case-sensitive comparison.
                var isTestTypeSupported = testExtensionProxy.SupportedTestTypes.Any(supportedTestType => supportedTestType.Name == testCategory.Type);
                if (isTestTypeSupported)
                {
                    // An extension that lists the type but lacks the Test feature is passed over,
                    // and the search goes on to later extensions.
                    var isFeatureSupported = testExtensionProxy.SupportedFeatures.Any(supportedFeature => supportedFeature == SupportedFeature.TestView);
                    if (isFeatureSupported)
                    {
                        return testExtensionProxy;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the TestExtensionProxy which supports the ITestCategory.
        /// </summary>
        /// <param name="testCategory"></param>
        /// <returns>TestExtensionProxy or null, if no TestExtensionProxy supporting the TestCategory was found</returns>
        public TestExtensionProxy GetTestExtension(ITestCategory testCategory)
        {
            return GetTestExtensionIfSupported(testCategory);
        }

        /// <summary>
        /// Checks whether a TestExtensionProxy exists which supports the passed ITestCategory.
        /// </summary>
        /// <param name="testCategory"></param>
        /// <returns>true, if a TestExtensionProxy supporting the TestCategory exists, or false if not.</returns>
        public bool IsTestExtensionSupported(ITestCategory testCategory)
        {
            return GetTestExtensionIfSupported(testCategory) != null;
        }

        /// <summary>
        /// Adds an ITestExtension to the container
        /// </summary>
        /// <param name="testExtension"></param>
        public void AddTestExtension(ITestExtension testExtension)
        {
            // It's hard to define a test extension which does not support any features.
            // For the application it is not relevant anyway so we skip extensions which do not support any feature.
            if (testExtension?.SupportedFeatures == null || !testExtension.SupportedFeatures.Any())
            {
                // A null extension, or one with a null or empty feature list, is dropped without
                // any error.
                return;
            }

            // We test extensions shouldn't be loaded multiple times so I don't allow adding the same test extension
            if (_extensionTypes.Contains(testExtension.GetType()))
            {
                // Duplicates are detected by runtime type, not by reference, so a second instance
                // of a type already added is ignored. The stored items are proxies, so the
                // original extension's type is what has to be compared.
                return;
            }

            _extensions.Add(new TestExtensionProxy(testExtension));
            _extensionTypes.Add(testExtension.GetType());
        }

        /// <summary>
        /// Returns a list of all TestExtensionProxies witch are supporting the given SupportedFeature
        /// </summary>
        /// <param name="feature"></param>
        /// <returns></returns>
        public List<TestExtensionProxy> GetExtensionsByFeature(SupportedFeature feature)
        {
            // Returns a new list each time, so callers can change it without affecting the
            // container.
            return _extensions.Where(x => x.SupportedFeatures.Contains(feature)).ToList();
        }

        #endregion
    }
}
