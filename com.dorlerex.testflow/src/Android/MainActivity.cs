using System.Reflection;
using Android.App;
using Android.OS;
using Ralsanex.TestFlowNGMobile.App.Commands;
using Ralsanex.TestFlowNGMobile.App.Interface;
using Ralsanex.TestFlowNGMobile.App.Views.Common;
using Xamarin.Forms.Platform.Android;

// The app's version (the manifest's versionName), as the user guide it ships with.
[assembly: AssemblyVersion("2.11.0.1")]

namespace Ralsanex.TestFlowNGMobile.App.Android
{
    /// <summary>
    /// The launcher activity: starts Xamarin.Forms and loads the TestFlow application.
    /// </summary>
    [Activity(Label = "TestFlow", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            var application = new DroidApplication(this);
            LoadApplication(application.CreateTestFlowApp());
        }

        /// <summary>
        /// The back key: the app's open popup that goes back itself (IGoBackPage) goes back through
        /// GoBackOnPopupCommand, other popups as Rg.Plugins.Popup closes them (the server
        /// configuration's closes itself in OnBackButtonPressed); the top modal page, else the page
        /// shown, may refuse (IValidateGoBackPage) and goes back itself (IGoBackPage); any other page
        /// is popped by Xamarin.Forms.
        /// </summary>
        public override void OnBackPressed()
        {
            var goBackOnPopup = Ioc.Instance.Get<GoBackOnPopupCommand>();
            var navigator = (Services.Navigator)Ioc.Instance.Get<INavigator>();
            if (goBackOnPopup.IsPopup() && navigator.PopupPage is IGoBackPage)
            {
                goBackOnPopup.Execute(null);
                return;
            }
            if (Rg.Plugins.Popup.Popup.SendBackPressed())
                return;

            var page = navigator.ModalPage ?? navigator.DetailPage;
            if (page is IValidateGoBackPage validateGoBackPage && !validateGoBackPage.CanGoBack())
                return;
            if (page is IGoBackPage goBackPage)
            {
                goBackPage.GoBack();
                return;
            }
            base.OnBackPressed();
        }
    }
}
