/*
 * Abstract base shared by the log entry types and taken by Logger.Write; it holds no state.
 */
namespace Ralsanex.Olx.Core.Logs
{
    public abstract class LogBase
    {
        public LogBase() : base()
        {
        }
    }
}
