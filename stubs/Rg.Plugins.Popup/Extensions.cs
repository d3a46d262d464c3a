// Stand-in for Rg.Plugins.Popup.Extensions: the files import this namespace; they call none of its
// navigation extensions, so it holds only the class that names it.
namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
    }
}
