namespace Ralsanex.TestFlowMobile.SDK
{
    using System.Windows.Input;

    /// <summary>
    /// An interface implemented by TestFlow and exposed to extensions.
    /// </summary>
    public interface ITestFlowViewHandle : ITestFlowHandle
    {
        /// <summary>
        /// Refreshes the main view.
        /// </summary>
        /// <returns>True if the action has succeeded; otherwise, false.</returns>
        bool RefreshMainView();

        /// <summary>
        /// Displays a toast with the specified message.
        /// </summary>
        /// <param name="toast">The message to display.</param>
        void DisplayToast(string toast);

        /// <summary>
        /// Displays a modal page.
        /// </summary>
        /// <param name="modalPage">The modal page to display.</param>
        /// <returns>True if the action has succeeded; otherwise, false.</returns>
        bool DisplayModalPage(object modalPage);

        /// <summary>
        /// Closes the modal page.
        /// </summary>
        /// <returns>True if the action has succeeded; otherwise, false.</returns>
        bool CloseModalPage();

        /// <summary>
        /// Adds a command to the context menu.
        /// </summary>
        /// <param name="commandText">The text of the context command.</param>
        /// <param name="command">Command to execute when this context command is selected.</param>
        /// <returns>True if the action has succeeded; otherwise, false.</returns>
        bool AddContextMenuCommand(string commandText, ICommand command);

        /// <summary>
        /// Removes the command from the context menu.
        /// </summary>
        /// <param name="command">The command to remove from the context menu.</param>
        /// <returns>True if the action has succeeded; otherwise, false.</returns>
        bool RemoveContextMenuCommand(ICommand command);
    }
}
