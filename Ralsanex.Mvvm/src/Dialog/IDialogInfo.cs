namespace Ralsanex.Mvvm.Dialog {
    /// <summary>
    /// A dialog's texts and buttons, and the user's answer once given.
    /// </summary>
    public interface IDialogInfo {
        string Title { get; }
        string Message { get; set; }
        string Ok { get; }
        string Cancel { get; }
        string Destroy { get; }
        string[] OtherChoices { get; }
        DialogResponse Response { get; }
        /// <summary>
        /// The chosen text when Response is Other.
        /// </summary>
        string OtherResponse { get; }
        /// <summary>
        /// Records the answer from the text of the button pressed.
        /// </summary>
        void SetDialogResponse(string buttonText);
        bool IsYesResponse();
    }
}
