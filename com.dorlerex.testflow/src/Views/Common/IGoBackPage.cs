namespace Ralsanex.TestFlowNGMobile.App.Views.Common
{
    /// <summary>
    /// A page or popup that closes itself when the user goes back.
    /// </summary>
    public interface IGoBackPage
    {
        void GoBack();
    }
}
