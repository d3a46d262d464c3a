/*
 * Dot-prefixed, lower-case extensions for the two file types.
 */
namespace Ralsanex.Olx.Core.Models
{
    public class FileExtensions
    {
        public const string OlxExtension = ".olx";
        public const string OlmExtension = ".iolm";
    }
}
