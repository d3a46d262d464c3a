// Stand-in for Rg.Plugins.Popup's PopupNavigation: the stack of open popups over the application's
// pages. Changes run on the UI thread; a pushed popup gets Appearing, a removed one Disappearing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        /// <summary>
        /// The animate flag of these calls is ignored in this stub and nothing moves, whereas
        /// Rg.Plugins.Popup plays the page's Animation when the flag is true.
        /// </summary>
        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task PopAllAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Contracts;

    public static class PopupNavigation
    {
        private static readonly Lazy<IPopupNavigation> Implementation =
            new Lazy<IPopupNavigation>(() => new PopupNavigationImpl());

        public static IPopupNavigation Instance => Implementation.Value;
    }

    internal class PopupNavigationImpl : IPopupNavigation
    {
        private readonly object _sync = new object();
        private readonly List<PopupPage> _stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (_sync)
                {
                    return _stack.ToList();
                }
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            return OnUiThread(() =>
            {
                lock (_sync)
                {
                    if (_stack.Contains(page))
                    {
                        throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                    }
                    _stack.Add(page);
                }
                // The application is the popup's parent, so its resources reach the popup's views.
                if (page.Parent == null && Application.Current != null)
                {
                    page.Parent = Application.Current;
                }
                // Shown by the platform from now on, so the page's alerts are displayed at once.
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            });
        }

        public Task PopAsync(bool animate = true)
        {
            return OnUiThread(() =>
            {
                PopupPage top;
                lock (_sync)
                {
                    if (_stack.Count == 0)
                    {
                        throw new IndexOutOfRangeException("No Page in PopupStack");
                    }
                    top = _stack[_stack.Count - 1];
                }
                Remove(top);
            });
        }

        public Task PopAllAsync(bool animate = true)
        {
            return OnUiThread(() =>
            {
                List<PopupPage> pages;
                lock (_sync)
                {
                    if (_stack.Count == 0)
                    {
                        throw new IndexOutOfRangeException("No Page in PopupStack");
                    }
                    pages = _stack.ToList();
                }
                pages.Reverse();
                foreach (PopupPage page in pages)
                {
                    Remove(page);
                }
            });
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }
            return OnUiThread(() =>
            {
                lock (_sync)
                {
                    if (!_stack.Contains(page))
                    {
                        throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
                    }
                }
                Remove(page);
            });
        }

        private void Remove(PopupPage page)
        {
            lock (_sync)
            {
                _stack.Remove(page);
            }
            page.SendDisappearing();
            if (page.Parent == Application.Current)
            {
                page.Parent = null;
            }
        }

        /// <summary>
        /// Runs the change at once on the UI thread, else posts it there; the task ends when it
        /// has run and carries its exception.
        /// </summary>
        private static Task OnUiThread(Action change)
        {
            if (!Device.IsInvokeRequired)
            {
                try
                {
                    change();
                    return Task.CompletedTask;
                }
                catch (Exception e)
                {
                    return Task.FromException(e);
                }
            }
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    change();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }
    }
}
