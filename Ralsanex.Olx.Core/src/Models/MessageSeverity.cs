/*
 * Severity of a user message, with Information as the default value 0.
 */
namespace Ralsanex.Olx.Core.Models
{
    public enum MessageSeverity
    {
        Information,
        Error,
        Question,
        Warning,
        UnhandledError
    }
}
