// Stand-in for Android.App of Mono.Android: activities and their attributes, the application context and alert
// dialogs (listed on the host's screen and answered there).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
    }

    /// <summary>The application object; Application.Context is the app-wide context.</summary>
    public class Application : Context
    {
        static Context context;

        public Application()
        {
            context ??= this;
        }

        public static Context Context => context ??= new Application();
    }

    /// <summary>A screen of the app. The host calls the life-cycle methods in the order Android does.</summary>
    public class Activity : Context
    {
        public override Context ApplicationContext => Application.Context;

        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public void Finish()
        {
            IsFinishing = true;
        }

        /// <summary>Every permission is granted at once; the result comes back on the UI thread as on a phone.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = permissions.Select(p => CheckSelfPermission(p)).ToArray();
            new Handler(Looper.MainLooper ?? throw new InvalidOperationException("no main looper"))
                .Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        // The host drives the life cycle through these.
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformStart() => OnStart();
        public void PerformResume() => OnResume();
        public void PerformPause() => OnPause();
        public void PerformStop() => OnStop();
        public void PerformDestroy()
        {
            OnDestroy();
            // The activity's window goes, and the dialogs shown in it with it.
            foreach (var dialog in HostDevice.OpenDialogs.Where(d => d.Context == this))
                dialog.Dismiss();
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    /// <summary>
    /// A system alert: shown, it stays open on the host's screen until a button (or list item) is answered there.
    /// </summary>
    public class AlertDialog : Java.Lang.Object
    {
        readonly List<(string text, EventHandler<DialogClickEventArgs> handler, int which)> buttons = new List<(string, EventHandler<DialogClickEventArgs>, int)>();

        AlertDialog()
        {
        }

        /// <summary>The context (activity) whose window shows the dialog.</summary>
        public Context Context { get; private set; }

        public string Title { get; private set; }

        public string Message { get; private set; }

        public bool Cancelable { get; private set; } = true;

        /// <summary>The texts the user can answer, list items first.</summary>
        public IReadOnlyList<string> Buttons => buttons.Select(b => b.text).ToArray();

        public void SetCancelable(bool cancelable) => Cancelable = cancelable;

        public void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public void Show() => HostDevice.AddDialog(this);

        public void Dismiss() => HostDevice.RemoveDialog(this);

        /// <summary>The user taps the button or item with this text: the dialog closes and its handler runs.</summary>
        public bool Answer(string text)
        {
            var button = buttons.FirstOrDefault(b => string.Equals(b.text, text, StringComparison.OrdinalIgnoreCase));
            if (button.text == null)
                return false;
            Dismiss();
            button.handler?.Invoke(this, new DialogClickEventArgs(button.which));
            return true;
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context)
            {
                dialog.Context = context;
            }

            public Builder SetTitle(string title)
            {
                dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler)
            {
                for (int i = 0; i < items.Length; i++)
                    dialog.buttons.Insert(i, (items[i], handler, i));
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(text, handler, -1);

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(text, handler, -2);

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => AddButton(text, handler, -3);

            public Builder SetCancelable(bool cancelable)
            {
                dialog.Cancelable = cancelable;
                return this;
            }

            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }

            Builder AddButton(string text, EventHandler<DialogClickEventArgs> handler, int which)
            {
                // A button without text is not shown (as on Android).
                if (!string.IsNullOrEmpty(text))
                    dialog.buttons.Add((text, handler, which));
                return this;
            }
        }
    }
}
