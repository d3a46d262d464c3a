namespace Ralsanex.TestFlow.Plugin.Opm.Views.Common
{
    /// <summary>
    /// Interface for back keyword on a Collection Page
    /// </summary>
    internal interface IGoBackPage
    {
        /// <summary>
        /// Method to Go Back
        /// </summary>
        void GoBack();
    }
}
