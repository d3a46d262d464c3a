/*
 * Shows a popup with a running activity indicator and a message while work runs, and closes it
 * from any thread. Dispose and DisposeAndWait both go through DisposePrivate, which waits for
 * Displayed, then on the UI thread sets _disposed and pops the top popup. The flag makes later
 * closes do nothing, while back presses and CanGoBack keep the user from leaving.
 */
using System;
using System.Threading;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using Ralsanex.TestFlowNG.ViewModels.Common;
using Ralsanex.TestFlowNGMobile.App.Views.Common;

using Ralsanex.Mvvm;

namespace Ralsanex.TestFlowNGMobile.App.CustomControls
{
    public class LoadingPopup : PopupPage, IProgressHandle, IDisposable, IValidateGoBackPage
    {
        private readonly Label _message;
        private bool _disposed;

        public LoadingPopup(string message)
        {
            BackgroundColor = Color.FromHex("#80000000");
            CloseWhenBackgroundIsClicked = false;

            var activityIndicator = new ActivityIndicator
            {
                Color = Color.White,
                Scale = 1,
                IsRunning = true
            };

            _message = new Label { Text = message, TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center };

            var stackLayout = new StackLayout { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, BackgroundColor = Color.Transparent };
                        
            stackLayout.Children.Add(activityIndicator);
            stackLayout.Children.Add(_message);
            Content = stackLayout;

        }

        /// <summary>
        /// Replaces the label text in place, so the wording can change while the popup stays open.
        /// </summary>
        public string Message { set { _message.Text = value; } }
        /// <summary>
        /// Must be set to true by whoever shows the popup; closing waits for it, polling every 200
        /// ms.
        /// </summary>
        public bool Displayed { get; set; }

        /// <summary>
        /// Blocks the calling thread until the popup has been popped, waiting on a signal that the
        /// completion callback sets.
        /// </summary>
        public void DisposeAndWait()
        {
            using (var signal = new AutoResetEvent(false))
            {
                TaskRunner.Current.RunNotOnUiThread(
                    () => DisposePrivate(() =>
                    {
                        signal.Set();
                    }));
                signal.WaitOne();
            }
        }

        public void Dispose()
        {
            TaskRunner.Current.Run(
                () => DisposePrivate(() =>
                {
                    //Nothing to do in here because page will be closed by this time
                }));
        }

        private void DisposePrivate(Action onComplete)
        {
            // Stops a close requested before the popup appears from running ahead of it; a close
            // that already finished ends the wait too.
            while (!Displayed && !_disposed)
            {
                TaskRunner.Current.Sleep(200);
            }

            if (_disposed)
            {
                return;
            }

            TaskRunner.Current.RunOnUiThread(
                async () =>
                {
                    // Checked again on the UI thread because two close calls can both pass the
                    // earlier check; the UI thread runs them one after another, so only the first
                    // pops.
                    if (_disposed)
                    {
                        return;
                    }
                    _disposed = true;

                    // PopAsync removes whichever popup is topmost; the count check avoids popping
                    // when the stack is empty.
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAsync();
                        onComplete();
                    }
                });
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press, so the popup stays open while loading.
            return true;
            
        }
        /// <summary>
        /// Returns false, reporting that going back is not allowed from this page.
        /// </summary>
        public bool CanGoBack()
        {
            return false;
        }

    }
}
