/*
 * Key-value settings storage, with a read overload that takes a default value.
 */
namespace Ralsanex.TestFlowNG.ViewModels.Services
{
    public interface IPlatformRegistry
    {
        string GetValue(string key);

        string GetValue(string key, string defaultValue);

        void SetValue(string key, string value);
    }
}
