namespace Ralsanex.TestFlowMobile.SDK
{
    using System.Threading.Tasks;

    /// <summary>
    /// An interface implemented by extensions in order to use tool view.
    /// </summary>
    public interface ITestFlowToolView : ITestFlowView
    {
        /// <summary>
        /// Gets a value indicating whether to use Page as the main view.
        /// </summary>
        /// <value><c>true</c> if view is Page; otherwise, <c>false</c>.</value>
        bool UsePageAsMainView { get; }

        /// <summary>
        /// Gets an icon from the extension to use in the Tools menu.
        ///
        /// On Android this should be an Android.Graphics.Drawable.Drawable.
        /// </summary>
        object MenuIcon { get; }

        /// <summary>
        /// Entering the tool context.
        /// </summary>
        /// <param name="handle">Tool handle.</param>
        /// <returns>void.</returns>
        Task Enter(ITestFlowToolHandle handle);
    }
}
