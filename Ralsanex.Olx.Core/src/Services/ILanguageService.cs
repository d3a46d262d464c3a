/*
 * Holds the current language as a read-write string.
 */
namespace Ralsanex.Olx.Core.Services
{
    public interface ILanguageService
    {
        string CurrentLanguage { get; set; }
    }
}
