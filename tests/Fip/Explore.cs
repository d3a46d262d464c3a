using Xunit;
namespace TestFlowMobile.Tests.Fip
{
    [Collection("Phone")]
    public class Explore
    {
        [Fact]
        public void Screens()
        {
            using (var host = new FipHost().Start())
            {
                host.WaitFor("FIP simulated probe");
                host.Phone.Run("tap \"Connect\"");
                host.WaitFor("[Capture]");
                host.Phone.Run("wait 1");
                host.Phone.Run("tap \"▼\"");
                host.Phone.Run("toggle 10");
                host.Phone.Run("tap \"Capture\"");
                host.WaitFor("Pass");
                host.Phone.Run("tap \"Result\"");
                host.Phone.Run("tap \"Close\"");
                host.Phone.Run("tap \"Identification\"");
                host.Phone.Run("tap \"Close\"");
                host.Phone.Run("tap \"User preferences\"");
                host.Phone.Run("pick 3 Always navigate");
                host.Phone.Run("tap \"Close\"");
                host.Phone.Run("tap \"Test configurations\"");
                host.Phone.Run("tap \"Close\"");
                host.Phone.Run("tap \"Live video\"");
                host.Phone.Run("tap \"Capture\"");
                host.Phone.Run("wait 2");
                System.Console.WriteLine(host.Output.ToString());
                System.Console.WriteLine(string.Join(",", host.Transactions));
            }
        }
    }
}
