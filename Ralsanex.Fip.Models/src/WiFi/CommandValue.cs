namespace Ralsanex.Fip.Models.WiFi
{
    /// <summary>
    /// Parameter sent with a probe command.
    /// </summary>
    public class CommandValue
    {
        public CommandValue(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }
    }

    /// <summary>
    /// Acknowledgement the probe returned for the last command.
    /// </summary>
    public class AckCommandValue : CommandValue
    {
        public AckCommandValue(CommandType commandType, object value) : base(value)
        {
            CommandType = commandType;
        }

        public CommandType CommandType { get; private set; }
    }
}
