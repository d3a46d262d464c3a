using Xamarin.Forms;

namespace FipMobile.Ui
{
    /// <summary>
    /// A button whose text can be changed from any thread: the change is made on the UI thread.
    /// </summary>
    class ThreadSafeButton : Button
    {
        public new string Text
        {
            get { return base.Text; }
            set { Device.BeginInvokeOnMainThread(() => base.Text = value); }
        }
    }
}
