/*
 * Content view whose binding context is a ThresholdViewModel taken from the IoC container. The
 * string set on InitView, directly or through a binding, is copied into the view model's
 * SourcePage on every change. Disposing the view also disposes that view model.
 */
using Ralsanex.TestFlow.Plugin.OLX.ViewModels;
using Ralsanex.TestFlow.Plugin.OLX.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThresholdView : ContentView, IDisposePage
    {
        public string InitView
        {
            get
            {
                return (string)GetValue(InitViewProperty);
            }
            set
            {
                SetValue(InitViewProperty, value);
            }
        }
        private ThresholdViewModel viewModel;

        /// <summary>
        /// The binding is two-way by default and starts as null, and InitViewPropertyChanged runs
        /// on every change of value.
        /// </summary>
        public static BindableProperty InitViewProperty =
            BindableProperty.Create("InitView",
                typeof(string),
                typeof(ThresholdView),
                default(string),
                BindingMode.TwoWay,
                null,
                InitViewPropertyChanged);

        public ThresholdView()
        {
            InitializeComponent();

            // The view model must be set here, before any InitView change, because the change
            // callback reads it.
            viewModel = Factory.IocInstance.Get<ThresholdViewModel>();
            BindingContext = viewModel;
        }

        private static void InitViewPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ThresholdView;
            // Reading InitView gives the same value as newValue, since the callback runs after the
            // value is stored.
            control.viewModel.SourcePage = control.InitView;
        }

        public void Dispose()
        {
            // The guard skips disposal when no view model is held.
            if (viewModel != null)
                viewModel.Dispose();
        }
    }
}
