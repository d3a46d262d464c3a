/*
 * Lists the UI cultures the application offers and maps each to a display name for language
 * pickers. SupportedUICultures holds one CultureInfo per supported ID; GetNativeName gives the
 * culture's own name and GetTranslatedName the name in the current resource language. Both Chinese
 * variants take their native names from resources instead of CultureInfo.NativeName. Matching is
 * by exact CultureInfo.Name, so a specific culture such as "de-DE" is not treated as "de".
 */
using Ralsanex.Olx.Core.Properties;
using System;
using System.Globalization;

namespace Ralsanex.Olx.Core.Models
{
    public class Globalization
    {
        /// <summary>
        /// Default and English share "en-US", so only the English label appears in the switch; a
        /// second case with the same value would not compile.
        /// </summary>
        public const string CulturesIDDefault = "en-US";
        public const string CulturesIDEnglish = "en-US";
        public const string CulturesIDGerman = "de";
        public const string CulturesIDSpanish = "es";
        public const string CulturesIDFrench = "fr";
        public const string CulturesIDPolish = "pl";
        public const string CulturesIDPotugeseBrazil = "pt-BR";
        public const string CulturesIDChineseSimplified = "zh-Hans";
        public const string CulturesIDChineseTraditional = "zh-Hant";
        public const string CulturesIDRussian = "ru-RU";

        /// <summary>
        /// Created once per process; the getter returns this same array instance on every call.
        /// </summary>
        private static readonly CultureInfo[] supportedUICultures = new CultureInfo[]
            {
                new CultureInfo(CulturesIDEnglish),
                new CultureInfo(CulturesIDGerman),
                new CultureInfo(CulturesIDSpanish),
                new CultureInfo(CulturesIDFrench),
                new CultureInfo(CulturesIDPolish),
                new CultureInfo(CulturesIDPotugeseBrazil),
                new CultureInfo(CulturesIDChineseSimplified),
                new CultureInfo(CulturesIDChineseTraditional),
                new CultureInfo(CulturesIDRussian)};

        public static CultureInfo[] SupportedUICultures
        {
            get { return supportedUICultures; }
        }

        /// <summary>
        /// An unknown or malformed name makes the CultureInfo constructor throw
        /// CultureNotFoundException.
        /// </summary>
        public static CultureInfo CultureInfoFromName(string name)
        {
            return new CultureInfo(name);
        }

        public static string GetNativeName(CultureInfo cultureInfo)
        {
            // Ordinal, case-sensitive comparison of the culture name; a null cultureInfo throws.
            if (cultureInfo.Name.Equals(CulturesIDChineseSimplified))
            {
                return Resources.ChineseSimplified;
            }
            if (cultureInfo.Name.Equals(CulturesIDChineseTraditional))
            {
                return Resources.ChineseTraditional;
            }
            return cultureInfo.NativeName;
        }

        public static string GetTranslatedName(CultureInfo cultureInfo)
        {
            // Only exact names match: "de" gives the German label, while "de-DE" or "fr-CA" fall
            // through to "- - -".
            switch (cultureInfo.Name)
            {
                case CulturesIDEnglish:
                    return Resources.LanguageEnglish;
                case CulturesIDGerman:
                    return Resources.LanguageGerman;
                case CulturesIDSpanish:
                    return Resources.LanguageSpanish;
                case CulturesIDFrench:
                    return Resources.LanguageFrench;
                case CulturesIDPolish:
                    return Resources.LanguagePolish;
                case CulturesIDPotugeseBrazil:
                    return Resources.LanguagePortugeseBrazil;
                case CulturesIDChineseSimplified:
                    return Resources.LanguageChineseSimplified;
                case CulturesIDChineseTraditional:
                    return Resources.LanguageChineseTraditional;
                case CulturesIDRussian:
                    return Resources.LanguageRussian;
            }
            return "- - -";
        }
    }
}
