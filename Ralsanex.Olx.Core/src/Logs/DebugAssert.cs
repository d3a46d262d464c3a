/*
 * An Information log entry that also records a condition; the message-only constructor sets
 * Condition to false, and the condition-only one passes a null message.
 */
namespace Ralsanex.Olx.Core.Logs
{
    public class DebugAssert : Information
    {
        public DebugAssert(bool condition)
            : this(condition, null)
        {
        }

        public DebugAssert(string message)
            : this(false, message)
        {
        }

        public DebugAssert(bool condition, string message)
            : base(message)
        {
            this.Condition = condition;
        }

        #region Properties

        public bool Condition { get; set; }

        #endregion
    }
}
