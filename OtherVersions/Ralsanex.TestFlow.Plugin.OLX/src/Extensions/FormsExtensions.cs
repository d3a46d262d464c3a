/*
 * Hooks the application's ModalPopped event. After a modal page is popped, its binding context is
 * disposed if it is IDisposable and then cleared. When the popped page is a page container, its
 * current page is handled instead.
 */
using System;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Extensions
{
    public static class FormsExtensions
    {
        public static Application UseRalsanexCore(this Application source)
        {
            source.ModalPopped += (sender, e) =>
            {
                var popPage = e.Modal;
                var modalPage = popPage as IPageContainer<Page>;
                if (modalPage != null)
                {
                    popPage = modalPage.CurrentPage;
                }

                if (popPage.BindingContext is IDisposable disposable)
                {
                    disposable.Dispose();
                }
                popPage.BindingContext = null;
            };

            return source;
        }
    }
}
