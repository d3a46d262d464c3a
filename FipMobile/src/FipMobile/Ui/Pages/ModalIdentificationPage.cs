/*
 * Wraps an IdentificationPage built from the given view model in a ModalPage, handing the close
 * command to the base constructor.
 */
using FipApp.Commands;
using Ralsanex.Catalog.Fip.ViewModels.Identification;

namespace FipMobile.Ui.Pages
{
    /// <summary>
    /// Modal page for new measure wizard.
    /// </summary>
    class ModalIdentificationPage: ModalPage
    {
        public ModalIdentificationPage(CloseModalIdentificationCommand command, IdentificationViewModel viewModel)
            : base(command, new IdentificationPage(viewModel))
        {
        }
    }
}
