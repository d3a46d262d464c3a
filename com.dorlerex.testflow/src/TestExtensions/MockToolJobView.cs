/*
 * Adds nothing to the base and shows only its title, button and list.
 */
namespace Ralsanex.TestFlowNGMobile.App.TestExtensions
{
    class MockToolJobView : MockBaseJobView
    {
        public MockToolJobView() : base()
        {
        }
    }
}
