using System.Windows.Input;
using Xamarin.Forms;
using Texts = Ralsanex.Fip.Resources.Properties.Fip.Resources;

namespace FipMobile.Ui.Pages
{
    public interface IModalPage
    {
        bool CanClose { get; }

        void Close();
    }

    /// <summary>
    /// A page shown modally with a button that closes it through its close command; the back
    /// button closes it the same way.
    /// </summary>
    public class ModalPage : NavigationPage, IModalPage
    {
        private readonly ICommand _closeCommand;

        public ModalPage(ICommand closeCommand, Page content)
            : base(content)
        {
            _closeCommand = closeCommand;
            content.ToolbarItems.Add(new ToolbarItem { Text = Texts.Close, Command = new Command(Close) });
        }

        public ModalPage(ICommand closeCommand, string title, View content)
            : this(closeCommand, new ContentPage { Title = title, Content = content })
        {
        }

        public bool CanClose
        {
            get { return _closeCommand.CanExecute(null); }
        }

        public void Close()
        {
            if (CanClose)
                _closeCommand.Execute(null);
        }

        protected override bool OnBackButtonPressed()
        {
            Close();
            return true;
        }
    }
}
