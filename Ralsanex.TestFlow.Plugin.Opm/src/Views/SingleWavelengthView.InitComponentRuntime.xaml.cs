/*
 * Loads SingleWavelengthView's XAML at runtime and looks up the elements named
 * SingleWavelengthsView and VerdictLabel by name, storing them in the matching private fields.
 */
using Ralsanex.Opm.Core;
using Ralsanex.TestFlow.Plugin.Opm.Views.Converter;
using Ralsanex.TestFlow.Plugin.Opm.Views.Controls;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TypeConverter = System.ComponentModel.TypeConverterAttribute;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
    public partial class SingleWavelengthView : ContentView
    {
        /// <summary>
        /// The XAML must be loaded first, because the named elements exist in the view's name scope
        /// only after that.
        /// </summary>
        private void __InitComponentRuntime() {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(SingleWavelengthView));
            SingleWavelengthsView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.ContentView>(this, "SingleWavelengthsView");
            VerdictLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Ralsanex.TestFlow.Plugin.Opm.Views.Controls.LabelAutoSize>(this, "VerdictLabel");
        }
        /// <summary>
        /// Both fields stay unassigned until __InitComponentRuntime has run.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ContentView SingleWavelengthsView;
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Ralsanex.TestFlow.Plugin.Opm.Views.Controls.LabelAutoSize VerdictLabel;
    }
}
