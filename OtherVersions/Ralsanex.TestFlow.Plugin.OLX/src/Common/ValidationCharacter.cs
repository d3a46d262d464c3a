/*
 * Makes a title usable as a file name, or reports whether it contains characters outside a narrow
 * allowed set. Both methods first turn a trailing hyphen into an underscore.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ralsanex.TestFlow.Plugin.OLX.Common
{
	static class ValidationCharacter
	{
        internal static string GetValidFileName(string title)
        {
            // IsNullOrWhiteSpace also covers null and empty, so any blank title gives an empty
            // string.
            if(string.IsNullOrEmpty(title) || string.IsNullOrWhiteSpace(title))
            {
                return String.Empty;
            }
            var result = title.ToArray();
            if (result.Last() == '-')
            {
                result[result.Length - 1] = '_';
            }

            var validTitle = new string(result.ToArray());
            // Each character outside the allowed list becomes an underscore, and so does a leading
            // whitespace character; for example "a/b" gives "a_b".
            var sanitised = Regex.Replace(validTitle, "([^a-zA-Z0-9!.*()_àâäèéêëîïôœùûüÿçÀÂÄÈÉÊËÎÏÔŒÙÛÜŸÇñáéíóúü-]|^\\s)", "_");

            return sanitised;
        }

        internal static bool IsInValidString(string title)
        {
            var result = title.ToArray();
            if (result.Last() == '-')
            {
                result[result.Length - 1] = '_';
            }
            var validTitle = new string(result.ToArray());
            // A smaller set than the one above: accented letters count as invalid here, and a
            // plain space counts as valid.
            var regexString = "([^a-zA-Z0-9!.*()_ -])";
            Regex regex = new Regex(regexString);
            return regex.IsMatch(validTitle);
        }
	}
}
