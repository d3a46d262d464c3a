/*
 * Builds the page's visual tree from its XAML markup at runtime, then looks up each named element
 * so the page's fields refer to the live controls. Loading has to finish before any lookup,
 * because the lookups search the name scope that loading fills.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.Opm.Views
{
  public sealed partial class PdfReportEditPage : ContentPage
  {
    /// <summary>
    /// Each field below is usable only after this method returns.
    /// </summary>
    private void __InitComponentRuntime()
    {
      // Creates every element declared in the markup for this page type and attaches it to this
      // page.
      global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::Ralsanex.TestFlow.Plugin.Opm.Views.PdfReportEditPage));
      // Both toolbar layouts are looked up whatever the platform, and each has a different
      // container type.
      toolbarLayoutForAndroid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.StackLayout>(((global::Xamarin.Forms.Element)(this)), "toolbarLayoutForAndroid");
      toolbarLayoutForiOS = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>(((global::Xamarin.Forms.Element)(this)), "toolbarLayoutForiOS");
      // The type argument of each lookup has to match the element type the markup declares under
      // that name.
      customTableView = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Ralsanex.TestFlow.Plugin.Opm.Views.Controls.CustomTableView>(((global::Xamarin.Forms.Element)(this)), "customTableView");
      entryName = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Ralsanex.TestFlow.Plugin.Opm.Views.Controls.BorderlessEntry>(((global::Xamarin.Forms.Element)(this)), "entryName");
      entryJobId = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Ralsanex.TestFlow.Plugin.Opm.Views.Controls.BorderlessEntry>(((global::Xamarin.Forms.Element)(this)), "entryJobId");
      entryClient = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Ralsanex.TestFlow.Plugin.Opm.Views.Controls.BorderlessEntry>(((global::Xamarin.Forms.Element)(this)), "entryClient");
      entryOperator = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Ralsanex.TestFlow.Plugin.Opm.Views.Controls.BorderlessEntry>(((global::Xamarin.Forms.Element)(this)), "entryOperator");
      entryLocation = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Ralsanex.TestFlow.Plugin.Opm.Views.Controls.BorderlessEntry>(((global::Xamarin.Forms.Element)(this)), "entryLocation");
      entryOperatorB = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Ralsanex.TestFlow.Plugin.Opm.Views.Controls.BorderlessEntry>(((global::Xamarin.Forms.Element)(this)), "entryOperatorB");
      entryLocationB = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Ralsanex.TestFlow.Plugin.Opm.Views.Controls.BorderlessEntry>(((global::Xamarin.Forms.Element)(this)), "entryLocationB");
      // The comments field is a multi-line Editor, unlike the single-line BorderlessEntry fields
      // above it.
      entryComments = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Editor>(((global::Xamarin.Forms.Element)(this)), "entryComments");
    }
  }
}
