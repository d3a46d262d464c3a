/*
 * Sanitizes a title for use as a file name and tests a title for characters outside a narrow
 * allowed set.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace Ralsanex.TestFlow.Plugin.Opm.Common
{
    internal static class ValidationCharacter
    {
        /// <summary>
        /// Gets the title where Invalid characters are
        /// replaced by '_' caracter.
        /// </summary>
        /// <param name="title">title.</param>
        /// <returns> (Valid) title.</returns>
        internal static string GetValidFileName(string title)
        {
            // Null, empty and whitespace-only titles all yield an empty string.
            if (string.IsNullOrEmpty(title) || string.IsNullOrWhiteSpace(title))
            {
                return string.Empty;
            }

            char[] charArray = title.ToArray();

            // A trailing hyphen becomes an underscore before the regex runs. Each disallowed
            // character, and whitespace at the very start, is then replaced by one underscore.
            // Example: "ab c-" gives "ab_c_".
            if (charArray.Last() == '-')
            {
                charArray[charArray.Length - 1] = '_';
            }

            return Regex.Replace(new string(charArray.ToArray()), @"([^a-zA-Z0-9!.*()\-_àâäèéêëîïôœùûüÿçÀÂÄÈÉÊËÎÏÔŒÙÛÜŸÇñáéíóúü]|^\s)", @"_");
        }

        /// <summary>
        /// The allowed set includes spaces but no accented letters. Returns true if any other
        /// character is present; an empty title makes Last() throw InvalidOperationException.
        /// </summary>
        internal static bool IsInValidString(string title)
        {
            char[] charArray = title.ToArray();

            if (charArray.Last() == '-')
            {
                charArray[charArray.Length - 1] = '_';
            }

            string titleParams = new string(charArray.ToArray());
            Regex regex = new Regex(@"([^a-zA-Z0-9!.*()_ -])");
            return regex.IsMatch(titleParams);
        }
    }
}
