/*
 * Matches an extension string against an enum member's name, ignoring case.
 */
using System;

namespace Ralsanex.Olx.Core.Models
{
    public static class FileExtensionsExtensions
    {
        public static bool CompareToExtensionWithDot(this FileExtensionsEnum fileExtension, string extensionWithDot)
        {
            // A member named Abc matches ".ABC" or ".abc", but not "abc"; a null argument throws.
            return extensionWithDot.ToLower() == "." + fileExtension.ToString().ToLower();
        }
    }
}
