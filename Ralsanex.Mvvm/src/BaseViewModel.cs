namespace Ralsanex.Mvvm {
    /// <summary>
    /// Base of the view models.
    /// </summary>
    public abstract class BaseViewModel : NotifierObject {
        protected BaseViewModel() {
        }
    }
}
