/*
 * Reports the current language short name and checks for Simplified Chinese.
 */
namespace Ralsanex.TestFlow.Plugin.Opm.Services.Contracts
{
    public interface ILanguageService
    {
        bool IsLanguageCodeSimplifiedChinese();
        string GetCurrentLanguageShortName();
    }
}
