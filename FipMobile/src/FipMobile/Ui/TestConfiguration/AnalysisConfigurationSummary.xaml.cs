/*
 * Shows a summary of an analysis configuration and, when its edit handler fires, opens a modal
 * page that hosts an AnalysisConfigurationFilter bound to the same view model. The modal's close
 * command calls Validate on that view model before doing its base close work, so edits made in the
 * filter are checked on the instance the summary displays.
 */
using System;
using Ralsanex.Fip2;
using Ralsanex.Fip.Resources.Properties.Fip;
using Ralsanex.Fip.ViewModels.ViewModels.TestConfigurations;
using Ralsanex.Mvvm.Behaviors;
using FipMobile.Commands;
using FipMobile.Ui.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FipMobile.Ui.TestConfiguration
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnalysisConfigurationSummary : ContentView
    {
        public AnalysisConfigurationSummary()
        {
            InitializeComponent();
        }

        public void OpenAnalysisConfigurationEdition(object sender, EventArgs e)
        {
            // The as cast yields null when the binding context is any other type.
            var viewModel = BindingContext as AnalysisConfigurationViewModel;
            var analysisConfigurationFilter = new AnalysisConfigurationFilter();

            var page = new ContentPage
            {
                Content = analysisConfigurationFilter,
                Title = Ralsanex.Fip.Resources.Properties.Fip.Resources.AnalysisConfiguration,
                Padding = 5d
            };

            Navigation.PushModalAsync(new SimpleModalPage(page, viewModel));
        }

        class SimpleModalPage : ModalPage
        {
            public SimpleModalPage(Page page, AnalysisConfigurationViewModel viewModel)
                : base(new SimpleCloseAndSaveCmd(page, viewModel), page)
            {
                // The hosted page shares the summary's view model, so the filter edits the same
                // object rather than a copy.
                page.BindingContext = viewModel;
            }
        }

        class SimpleCloseAndSaveCmd : SimpleCloseCmd
        {
            private readonly AnalysisConfigurationViewModel _viewModel;

            public SimpleCloseAndSaveCmd(Page page, AnalysisConfigurationViewModel viewModel)
                : base(page)
            {
                _viewModel = viewModel;
            }

            public override void Execute(object parameter)
            {
                // Validation runs first, before the base command executes.
                _viewModel.Validate();
                base.Execute(parameter);
            }
        }
    }
}
