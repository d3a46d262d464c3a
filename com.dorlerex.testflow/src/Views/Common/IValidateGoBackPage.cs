namespace Ralsanex.TestFlowNGMobile.App.Views.Common
{
    /// <summary>
    /// A page that may refuse to be left.
    /// </summary>
    public interface IValidateGoBackPage
    {
        bool CanGoBack();
    }
}
