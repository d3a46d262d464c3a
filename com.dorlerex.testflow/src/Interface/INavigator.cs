using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Interface
{
    /// <summary>
    /// The Forms navigation as the app sees it: the popup shown, the modal stack and the back
    /// action; Start makes it follow ApplicationStates.
    /// </summary>
    public interface INavigator
    {
        PopupPage PopupPage { get; }

        void Start();

        Task PopModalAsync();

        Task PushModalAsync(Page page);

        Task PresentMenu();
    }
}
