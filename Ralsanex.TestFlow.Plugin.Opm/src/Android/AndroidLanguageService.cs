/*
 * Answers language questions from the current UI culture on every call, with nothing cached, so a
 * culture change shows up on the next call.
 */
using System.Globalization;
using Ralsanex.TestFlow.Plugin.Opm.Services.Contracts;

namespace Ralsanex.TestFlow.Plugin.Opm.Android
{
    internal class AndroidLanguageService : ILanguageService
    {
        public bool IsLanguageCodeSimplifiedChinese()
        {
            // True for "zh-CN" and any name starting "zh-Hans", such as "zh-Hans-CN"; "zh-TW"
            // gives false.
            return CultureInfo.CurrentUICulture.Name == "zh-CN" || CultureInfo.CurrentUICulture.Name.StartsWith("zh-Hans");
        }

        /// <summary>
        /// The two-letter code of the UI language, for example "en".
        /// </summary>
        public string GetCurrentLanguageShortName()
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }
    }
}
