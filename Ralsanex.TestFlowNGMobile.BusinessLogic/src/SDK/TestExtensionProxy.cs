/*
 * Wraps an ITestExtension so callers get long-lived view proxies instead of the extension's own
 * views. Name, permissions, supported features and test types pass straight through to the wrapped
 * extension. GetTestViewProxy and GetToolViewProxy create their proxy once. On every call they ask
 * the extension for a fresh view and swap it into that same proxy. The direct GetTestView and
 * GetToolView throw, which steers callers to the proxy methods.
 */
using Ralsanex.Mvvm;
using Ralsanex.TestFlowMobile.SDK;
using System;
using System.Collections.Generic;

namespace Ralsanex.TestFlowNGMobile.BusinessLogic.SDK
{
    public class TestExtensionProxy : ITestExtension
    {
        #region Fields

        private readonly ITestExtension _testExtension;
        private TestFlowTestViewProxy _testProxy;
        private TestFlowToolViewProxy _toolProxy;

        #endregion

        #region Constructor

        public TestExtensionProxy(ITestExtension testExtension)
        {
            _testExtension = testExtension;
        }

        #endregion

        #region Properties

        public string Name { get { return _testExtension.Name; } }

        public ExtensionPermission[] Permissions { get { return _testExtension.Permissions; } }

        public IList<SupportedFeature> SupportedFeatures { get { return _testExtension.SupportedFeatures; } }

        public IList<TestType> SupportedTestTypes { get { return _testExtension.SupportedTestTypes; } }
        #endregion

        #region Methods

        public TestFlowTestViewProxy GetTestViewProxy()
        {
            if (_testProxy == null)
            {
                _testProxy = new TestFlowTestViewProxy();
            }

            try
            {
                // ChangeView disposes the previous inner view unless the extension returns the
                // same instance again.
                _testProxy.ChangeView(_testExtension.GetTestView());
            }
            catch (Exception ex)
            {
                // If the extension throws, the error is logged and the proxy is emptied, so the
                // caller still gets a non-null proxy whose calls return defaults.
                Log.LogException(this, ex);
                _testProxy.ChangeView(null);
            }

            return _testProxy;
        }

        public ITestFlowTestView GetTestView()
        {
            throw new ApplicationException("Call GetTestViewProxy instead");
        }

        public TestFlowToolViewProxy GetToolViewProxy( )
        {
            if (_toolProxy == null)
            {
                _toolProxy = new TestFlowToolViewProxy();
            }
           
            try
            {
                _toolProxy.ChangeView(_testExtension.GetToolView());
            }
            catch (Exception ex)
            {
                Log.LogException(this, ex);
                _toolProxy.ChangeView(null);
            }

            return _toolProxy;
        }

        public ITestFlowToolView GetToolView()
        {
            throw new ApplicationException("Call GetToolViewProxy instead");
        }

        #endregion
    }
}
