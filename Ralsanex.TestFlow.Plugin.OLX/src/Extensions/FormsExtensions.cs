/*
 * Hooks Application.ModalPopped so that each popped modal's page, or the current page of a
 * container modal, has an IDisposable binding context disposed and then detached. Returns the
 * application for chaining, and each call adds another handler.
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
                Page page = e.Modal;

                if (page is IPageContainer<Page> container)
                {
                    page = container.CurrentPage;
                }

                if (page.BindingContext is IDisposable disposable)
                {
                    disposable.Dispose();
                }

                page.BindingContext = null;
            };

            return source;
        }
    }
}
