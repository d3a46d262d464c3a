/*
 * Pairs an extension proxy with the view it currently shows, and gives null-tolerant reads of the
 * extension's name and supported features. Either constructor or Initialize sets the extension;
 * the view is set by Initialize or by subclasses through the protected setter. The generic
 * subclass only adds a typed read of the view.
 */
using Ralsanex.TestFlow.JobManager.Definitions;
using Ralsanex.TestFlowMobile.SDK;
using Ralsanex.TestFlowNGMobile.BusinessLogic.SDK;

namespace Ralsanex.TestFlowNG.ViewModels.Extensions
{
	public abstract class TestExtensionInfo
	{
		public ITestFlowView TestFlowView { get; protected set; }
		public TestExtensionProxy TestExtension { get; private set; }

		protected TestExtensionInfo()
		{ }

		protected TestExtensionInfo(TestExtensionProxy testExtension)
		{
			TestExtension = testExtension;
		}

		/// <summary>
		/// Overwrites both the extension and the view, so it can rebind an info that was created
		/// empty.
		/// </summary>
		public void Initialize(TestExtensionProxy testExtension, ITestFlowView testFlowView)
		{
			TestExtension = testExtension;
			TestFlowView = testFlowView;
		}

		public bool SupportFeature(SupportedFeature feature)
		{
			return GetTestExtensionValue(x => x.SupportedFeatures.Contains(feature), false);
		}

		public string GetName()
		{
			return GetTestExtensionValue(x => x.Name, string.Empty);
		}

		/// <summary>
		/// With no extension set it returns the default, so SupportFeature gives false and GetName
		/// gives an empty string.
		/// </summary>
		T GetTestExtensionValue<T>(System.Func<ITestExtension, T> getFunc, T defaultValue)
		{
			if (TestExtension == null)
				return defaultValue;
			return getFunc(TestExtension);
		}
	}

	public class TestExtensionInfo<TView> : TestExtensionInfo
		where TView : ITestFlowView
	{
		public TestExtensionInfo()
		{ }

		public TestExtensionInfo(TestExtensionProxy testExtension)
			:base(testExtension)
		{ }

		/// <summary>
		/// Casts the stored view on each call; the cast fails if the view is of another type.
		/// </summary>
		public TView GetView()
		{
			return (TView)TestFlowView;
		}
	}
}
