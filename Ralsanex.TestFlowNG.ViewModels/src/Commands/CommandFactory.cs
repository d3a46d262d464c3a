using System.Windows.Input;
using Ralsanex.Mvvm;
using Ralsanex.TestFlowNGMobile.BusinessLogic.SDK;

namespace Ralsanex.TestFlowNG.ViewModels.Commands
{
    /// <summary>
    /// Command factory for all basic <see cref="ICommand"/>
    /// </summary>
    public class CommandFactory : Factory
    {
        public CommandFactory(IIoc ioc) : base(ioc)
        {
        }

        /// <summary>
        /// Get a new instance of <see cref="PushPageCommand"/>.
        /// </summary>
        public ICommand GetPushPageCommand(ApplicationStates.Page page)
        {
            // Each call resolves a fresh command through the container and binds it to one target
            // page.
            var command = Get<PushPageCommand>();
            command.Initialize(page);
            return command;
        }

        /// <summary>
        /// Get a new instance of <see cref="PushPageCommand"/>.
        /// </summary>
        public ICommand GetPushPageCommand(ApplicationStates.ModalPage modalPage)
        {
            var command = Get<PushPageCommand>();
            command.Initialize(modalPage);
            return command;
        }

        /// <summary>
        /// Get a new instance of <see cref="OpenToolExtensionCommand"/>.
        /// </summary>
        /// <returns>Command instance</returns>
        public OpenToolExtensionCommand GetOpenOffJobExtensionCommand(TestExtensionProxy extension)
        {
            // The extension is bound at creation; the command acts on that extension only.
            var command = Get<OpenToolExtensionCommand>();
            command.Initialize(extension);
            return command;
        }

        /// <summary>
        /// Get a new instance of <see cref="PhoneCallCommand"/>.
        /// </summary>
        public ICommand GetPhonCallCommand(string phoneNumber)
        {
            // Each call returns its own instance, so commands for different numbers do not share
            // state.
            PhoneCallCommand callPhone = Get<PhoneCallCommand>();
            callPhone.Initialize(phoneNumber);
            return callPhone;
        }

        /// <summary>
        /// Get a new instance of <see cref="WriteEmailCommand"/>.
        /// </summary>
        public ICommand GetWriteEmailCommand(string emailAddress)
        {
            var email = Get<WriteEmailCommand>();
            email.Initialize(emailAddress);
            return email;
        }

        /// <summary>
        /// Get a new instance of <see cref="OpenWebPage"/>.
        /// </summary>
        public ICommand GetOpenWebPageCommand(string urlAddress)
        {
            OpenWebPage command = Get<OpenWebPage>();
            command.Initialize(urlAddress);
            return command;
        }
    }
}
