using System.Reflection;
using Android.App;
using Android.OS;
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
    }
}
