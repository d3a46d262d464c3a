namespace Ralsanex.Mvvm.Dialog {
    /// <summary>
    /// Which button answered a dialog: Cancel (also when no answer came), Ok, Accept for the
    /// destroy button, Other for one of the other choices.
    /// </summary>
    public enum DialogResponse {
        Cancel,
        Ok,
        Accept,
        Other
    }
}
