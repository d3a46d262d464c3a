namespace Ralsanex.TestFlowNG.ViewModels.Extensions
{
    /// <summary>
    /// The FMS access token handed to extensions that support FMS authentication; empty until one
    /// is set.
    /// </summary>
    public class FmsAuthentication
    {
        public static FmsAuthentication Current { get; } = new FmsAuthentication();

        public string FmsAccessToken { get; set; } = string.Empty;
    }
}
