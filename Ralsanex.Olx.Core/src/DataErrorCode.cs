namespace Ralsanex.Olx.Core
{
    /// <summary>
    /// The numeric values may cross the link, so existing codes keep their numbers.
    /// </summary>
    public enum DataErrorCode
    {
        Success = 0,
        NullOrEmptyCommand = 1,
        UnsupportedCommand = 2,
        InvalidCommandArgs = 3,
        InvalidFormat = 4,
        InvalidId = 5,
        UnexpectedError = 6,
        /// <summary>Set by the client when a data read returns nothing; the device never sends it.</summary>
        NullData = 7
    }
}
