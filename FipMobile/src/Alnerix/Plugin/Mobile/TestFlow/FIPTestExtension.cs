/*
 * Describes the plugin to the test-flow host: its display name, one test type, the test-view
 * feature and two permissions, all fixed in the constructor. GetTestView hands out a cached view
 * and builds a new one only when none exists or the last one was disposed.
 */
using Ralsanex.Fip.ViewModels.ViewModels.ApplicationBar.Items;
using Ralsanex.TestFlowMobile.SDK;
using System;
using System.Collections.Generic;
using Ralsanex.Fip.Resources.Properties;
using Ralsanex.Fip.ViewModels.ViewModels.LiveVideo;

namespace Alnerix.Plugin.Mobile.TestFlow
{
    /// <summary>
    /// Entry point the host uses to register the ALNERIX2 test type, its test view and the storage
    /// and geolocation permissions.
    /// </summary>
    public class FIPTestExtension : ITestExtension
    {
        private FipTestFlowTestView _testView;

        public string Name { get { return Ralsanex.Fip.Resources.Properties.Fip.Resources.ConnectorMax2; } }
        public ExtensionPermission[] Permissions { get; private set; }

        public IList<SupportedFeature> SupportedFeatures { get; private set; }

        public IList<TestType> SupportedTestTypes { get; private set; }

        public FIPTestExtension()
        {
            SupportedTestTypes = new List<TestType>()
            {
                new TestType("ALNERIX2"),
            };

            SupportedFeatures = new List<SupportedFeature>()
            {
                SupportedFeature.TestView
            };

            Permissions = new[]
            {
                ExtensionPermission.ExternalStorage,
                ExtensionPermission.GeoLocation,
            };
        }

        public ITestFlowTestView GetTestView()
        {
            // The view is reused across calls, so a second call returns the same instance unless
            // IsDisposed has become true in between.
            if (_testView == null || _testView.IsDisposed)
                _testView = new FipTestFlowTestView();

            return _testView;
        }

        public ITestFlowToolView GetToolView()
        {
            // Only TestView is listed in SupportedFeatures, and asking for a tool view throws
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
