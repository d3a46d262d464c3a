/*
 * Holds the strings for the side menu entries as settable properties and has no logic of its own.
 */
namespace Ralsanex.TestFlowNGMobile.App.Model
{
    public class SideMenuModel
    {
        public string TestFlow { get; set; }
        public string UserAccount { get; set; }
        public string Name { get; set; }
        public string SignIn { get; set; }
        public string Settings { get; set; }
        public string Support { get; set; }
    }
}
