/*
 * Outcome states of a login attempt, including not registered and gateway error.
 */
namespace Ralsanex.TestFlowNG.ViewModels.Login
{
    public enum LoginStatus
    {
        LoggedIn,
        NotLoggedIn,
        NotRegistered,
        GatewayError
    }
}
