using System;
using System.Windows.Input;
using FipApp.States;
using Ralsanex.Fip.Models.Identifications;

namespace FipApp.Commands
{
    /// <summary>
    /// Closes the modal page on display: the modal state goes back to None.
    /// </summary>
    public class CloseModalPageCommand : ICommand
    {
        private readonly ApplicationStatesSubject _applicationStates;

        public CloseModalPageCommand(ApplicationStatesSubject applicationStates)
        {
            _applicationStates = applicationStates;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public virtual void Execute(object parameter)
        {
            _applicationStates.SetModalState(ModalState.None);
        }
    }

    /// <summary>
    /// Closes the identification page, keeping the identification as it was left.
    /// </summary>
    public class CloseModalIdentificationCommand : CloseModalPageCommand
    {
        private readonly IIdentificationRepository _identificationRepository;

        public CloseModalIdentificationCommand(ApplicationStatesSubject applicationStates, IIdentificationRepository identificationRepository) : base(applicationStates)
        {
            _identificationRepository = identificationRepository;
        }

        public override void Execute(object parameter)
        {
            _identificationRepository.Identification?.CommitChanges();
            base.Execute(parameter);
        }
    }
}
