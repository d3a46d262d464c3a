/*
 * Shows the analysis configuration and the test configurations as a modal page, whose close button
 * and back button both run the shared close-modal-page command.
 */
using FipApp.Commands;
using FipMobile.Ui.TestConfiguration;
using Ralsanex.Fip.ViewModels.Commands;
using Ralsanex.Fip.ViewModels.ViewModels.TestConfigurations;
using Texts = Ralsanex.Fip.Resources.Properties.Fip.Resources;

namespace FipMobile.Ui.Pages
{
    /// <summary>
    /// The analysis configuration and the test configurations.
    /// </summary>
    class TestConfigurationsPage : ModalPage
    {
        /// <summary>
        /// The list view reads all its data from the view model set as its binding context.
        /// </summary>
        public TestConfigurationsPage(CommandFactory commandFactory, TestConfigurationsViewModel viewModel)
            : base(commandFactory.GetCommand<CloseModalPageCommand>(), Texts.TestConfigurations, new AnalysisConfigurationAndTestConfigListView { BindingContext = viewModel })
        {
        }
    }
}
