/*
 * Reads and writes named string properties of the app settings.
 */
namespace Ralsanex.TestFlow.Plugin.Opm.Services.Contracts
{
    public interface IAppSettingsService
    {
        void SetAppServiceProperty(string propertyName, string value);

        string GetAppServiceProperty(string propertyName);
    }
}
