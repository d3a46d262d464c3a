// Stand-in for Rg.Plugins.Popup's Popup class on Android: the activity hands it the back key, which goes to the
// top popup (closed unless it keeps the key); with no popup open, the activity's own back handling runs.
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>True when a popup took the back key; else backPressedHandler runs and false is returned.</summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var top = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (top == null)
            {
                backPressedHandler?.Invoke();
                return false;
            }
            if (!top.SendBackButtonPressed())
            {
                PopupNavigation.Instance.PopAsync();
            }
            return true;
        }
    }
}
