using Ralsanex.Mvvm;

namespace FipMobile.UiNew.Pages
{
    /// <summary>
    /// Builds the views and pages of the plug-in from the FIP container, so a view bound as a
    /// singleton is shown again rather than rebuilt.
    /// </summary>
    public class ViewFactory
    {
        private readonly IIoc _container;

        public ViewFactory(IIoc container)
        {
            _container = container;
        }

        public T GetView<T>()
        {
            return _container.Get<T>();
        }

        public T GetPage<T>()
        {
            return _container.Get<T>();
        }

        /// <summary>
        /// For the parts without a screen of their own, such as the user messages.
        /// </summary>
        public T GetLogicView<T>()
        {
            return _container.Get<T>();
        }
    }
}
