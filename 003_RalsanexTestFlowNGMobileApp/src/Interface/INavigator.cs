using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Interface
{
    /// <summary>
    /// The Forms navigation as the views and commands see it: the popup shown and the modal stack.
    /// </summary>
    public interface INavigator
    {
        PopupPage PopupPage { get; }

        Task PopModalAsync();

        Task PushModalAsync(Page page);
    }
}
