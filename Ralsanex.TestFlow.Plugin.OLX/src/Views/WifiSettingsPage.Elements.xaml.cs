/*
 * Declares the page's named element fields and three nested helper classes. Each list loader
 * passes its parentValues and root into a new WifiNetworkCellTemplate and returns whatever that
 * template's LoadDataTemplate returns. As a result, both network lists get their rows from the one
 * shared cell template.
 */
using Ralsanex.TestFlow.Plugin.OLX.Views.Controls;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views
{
    /// <summary>
    /// The named elements that the code-built InitializeComponent (WifiSettingsPage.Layout) fills, and
    /// the row template loaders of its two network lists.
    /// </summary>
    public partial class WifiSettingsPage : ContentPage, Common.IGoBackPage
    {
        private WifiSettingsPage WifiSettings;
        private StackLayout toolbarLayoutForAndroid;
        private Grid toolbarLayoutForiOS;
        private SwitchCellView sectionWifiControl;
        private ListView listSavedNetworks;
        private ListView listAvailableNetworks;

        private sealed partial class WifiNetworkCellTemplate
        {
            internal object[] parentValues;
            internal object root;
        }

        /// <summary>
        /// Each call creates a new template object that holds the same parentValues and root
        /// references.
        /// </summary>
        private sealed class SavedNetworksTemplateLoader
        {
            internal object[] parentValues;
            internal object root;

            internal object LoadDataTemplate()
            {
                return new WifiNetworkCellTemplate { parentValues = parentValues, root = root }.LoadDataTemplate();
            }
        }

        private sealed class AvailableNetworksTemplateLoader
        {
            internal object[] parentValues;
            internal object root;

            internal object LoadDataTemplate()
            {
                return new WifiNetworkCellTemplate { parentValues = parentValues, root = root }.LoadDataTemplate();
            }
        }
    }
}
