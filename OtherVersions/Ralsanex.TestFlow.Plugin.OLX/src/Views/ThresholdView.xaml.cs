/*
 * Binds this view to a view model fetched from Factory.IocInstance and copies the InitView
 * bindable string into the view model's SourcePage whenever it changes. Disposing the view
 * disposes that view model.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ThresholdView : ContentView, IDisposePage
	{
		private ThresholdViewModel viewModel;
		public string InitView
		{
			get { return (string)GetValue(InitViewProperty); }
			set { SetValue(InitViewProperty, value); }
		}

		public static BindableProperty InitViewProperty =
			BindableProperty.Create("InitView", typeof(string), typeof(ThresholdView), null, BindingMode.TwoWay, null, InitViewPropertyChanged);



		public ThresholdView()
		{
			InitializeComponent();
			
			viewModel = Factory.IocInstance.Get<ThresholdViewModel>();
			BindingContext = viewModel;
		}


		/// <summary>
		/// Runs after the new value is stored, so reading InitView gives newValue; it depends on
		/// the constructor having already set viewModel.
		/// </summary>
		private static void InitViewPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			ThresholdView self = bindable as ThresholdView;
			self.viewModel.SourcePage = self.InitView;
		}


		/// <summary>
		/// Skips disposal if no view model was obtained.
		/// </summary>
		public void Dispose()
		{
			if (viewModel != null)
			{
				viewModel.Dispose();
			}
		}
	}
}
