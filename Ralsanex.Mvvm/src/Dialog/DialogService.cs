namespace Ralsanex.Mvvm.Dialog {
    /// <summary>
    /// Shows the dialog described for each message; the platform's subclass does the display.
    /// </summary>
    public abstract class DialogService<TMessage> {
        public abstract IDialogInfo GetDialogInfo(TMessage message);

        /// <summary>
        /// Shows the dialog and returns at once; the answer is set on the info later.
        /// </summary>
        public abstract void ShowDialog(IDialogInfo dialogInfo);

        public void ShowDialog(TMessage message) {
            ShowDialog(GetDialogInfo(message));
        }

        public IDialogInfo ShowDialogAndWait(TMessage message) {
            return ShowDialogAndWait(GetDialogInfo(message));
        }

        /// <summary>
        /// Shows the dialog and blocks until the user answered, so it must not be called on the UI
        /// thread.
        /// </summary>
        public IDialogInfo ShowDialogAndWait(IDialogInfo dialogInfo) {
            ShowDialog(dialogInfo);
            (dialogInfo as DialogInfoBase)?.WaitResponse();
            return dialogInfo;
        }
    }
}
