/*
 * A log entry holding one message, fixed at construction, which ToString returns as is, null
 * included.
 */
namespace Ralsanex.Olx.Core.Logs
{
    public class Information : LogBase
    {
        public Information(string message)
        {
            this.Message = message;
        }

        #region Properties

        public string Message{ get; }

        public override string ToString()
        {
            return Message;
        }

        #endregion
    }
}
