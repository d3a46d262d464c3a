// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity and its platform: loads the Forms
// application and runs its OnStart/OnSleep/OnResume with the activity's life cycle; whenever the UI thread runs dry
// it sends Appearing/Disappearing to the pages that came into or went out of view; it shows Page.DisplayAlert and
// DisplayActionSheet as Android alert dialogs; the back button goes to the top page as on a phone.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Xamarin.Forms.Internals;
using AlertDialog = Android.App.AlertDialog;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        PagePresenter presenter;
        bool stopped;

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            presenter = new PagePresenter(this, application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (stopped)
                application?.SendResume();
            else
                application?.SendStart();
            stopped = false;
        }

        protected override void OnStop()
        {
            base.OnStop();
            stopped = true;
            application?.SendSleep();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            presenter?.Close();
        }

        /// <summary>The top page (the top modal, else the main page) handles back first; if it does not, the activity ends.</summary>
        public override void OnBackPressed()
        {
            if (presenter != null && presenter.SendBackPressed())
                return;
            base.OnBackPressed();
        }

        /// <summary>The pages in view, outermost first: the top modal (else the main page) and the pages shown inside it.</summary>
        public static IReadOnlyList<Page> VisiblePages(Application application)
        {
            var pages = new List<Page>();
            var main = application?.MainPage;
            if (main == null)
                return pages;
            var top = main.Navigation.ModalStack.LastOrDefault() ?? main;
            AddShown(top, pages);
            return pages;
        }

        static void AddShown(Page page, List<Page> pages)
        {
            if (page == null || pages.Contains(page))
                return;
            pages.Add(page);
            switch (page)
            {
                case FlyoutPage flyout:
                    AddShown(flyout.Flyout, pages);
                    AddShown(flyout.Detail, pages);
                    break;
                case IPageContainer<Page> container:
                    AddShown(container.CurrentPage, pages);
                    break;
            }
        }

        class PagePresenter : MessageQueue.IIdleHandler
        {
            readonly FormsAppCompatActivity activity;
            readonly Application application;
            List<Page> shown = new List<Page>();
            bool closed;

            public PagePresenter(FormsAppCompatActivity activity, Application application)
            {
                this.activity = activity;
                this.application = application;
                Looper.MainLooper?.Queue.AddIdleHandler(this);
                // Every element of the app is on the platform (as a renderer makes it), so it measures and lays out.
                application.DescendantAdded += (sender, e) => Enable(e.Element);
                Enable(application);
                MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (sender, arguments) => ShowAlert(arguments));
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet", (sender, arguments) => ShowActionSheet(arguments));
            }

            /// <summary>The activity is destroyed: it shows nothing more.</summary>
            public void Close()
            {
                closed = true;
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet");
            }

            public bool QueueIdle()
            {
                if (closed)
                    return false;
                var now = VisiblePages(application).ToList();
                // A page in view is on the platform: what it queued (alerts, action sheets) goes out now.
                foreach (var page in now.Where(p => !p.IsPlatformEnabled))
                    Enable(page);
                // The page on top fills the screen.
                var screen = Device.Info.ScaledScreenSize;
                if (now.Count > 0 && now[0].Bounds != new Rectangle(0, 0, screen.Width, screen.Height))
                    now[0].Layout(new Rectangle(0, 0, screen.Width, screen.Height));
                foreach (var page in Enumerable.Reverse(shown).Where(p => !now.Contains(p)))
                    page.SendDisappearing();
                foreach (var page in now.Where(p => !shown.Contains(p)))
                    page.SendAppearing();
                shown = now;
                return true;
            }

            static void Enable(Element element)
            {
                if (element is VisualElement visual)
                    visual.IsPlatformEnabled = true;
                foreach (var child in ((IElementController)element).LogicalChildren)
                    Enable(child);
            }

            public bool SendBackPressed()
            {
                var main = application.MainPage;
                var top = main?.Navigation.ModalStack.LastOrDefault() ?? main;
                return top != null && top.SendBackButtonPressed();
            }

            void ShowAlert(AlertArguments arguments)
            {
                var builder = new AlertDialog.Builder(activity);
                builder.SetTitle(arguments.Title);
                builder.SetMessage(arguments.Message);
                if (arguments.Accept != null)
                    builder.SetPositiveButton(arguments.Accept, (s, e) => arguments.SetResult(true));
                builder.SetNegativeButton(arguments.Cancel, (s, e) => arguments.SetResult(false));
                builder.Create().Show();
            }

            void ShowActionSheet(ActionSheetArguments arguments)
            {
                var items = arguments.Buttons?.Where(b => b != null).ToArray() ?? new string[0];
                var builder = new AlertDialog.Builder(activity);
                builder.SetTitle(arguments.Title);
                builder.SetItems(items, (s, e) => arguments.SetResult(items[e.Which]));
                if (arguments.Destruction != null)
                    builder.SetPositiveButton(arguments.Destruction, (s, e) => arguments.SetResult(arguments.Destruction));
                if (arguments.Cancel != null)
                    builder.SetNegativeButton(arguments.Cancel, (s, e) => arguments.SetResult(arguments.Cancel));
                builder.Create().Show();
            }
        }
    }
}
