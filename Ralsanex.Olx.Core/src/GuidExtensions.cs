/*
 * Formats a Guid as 32 hex digits without hyphens or braces, and Guid.Empty as an empty string.
 */
using System;

namespace Ralsanex.Olx.Core
{
    public static class GuidExtensions
    {
        public static string ToStringDigitsOnly(this Guid guid)
        {
            if (guid.Equals(Guid.Empty))
            {
                return string.Empty;
            }
            return guid.ToString("N");
        }
    }
}
