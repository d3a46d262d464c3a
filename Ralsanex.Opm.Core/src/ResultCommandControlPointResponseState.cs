namespace Ralsanex.Opm.Core
{
    /// <summary>
    /// test result error codes
    /// </summary>
    public enum ResultCommandControlPointResponseState : byte
    {
        /// <summary>
        /// There is no zero member, so default(ResultCommandControlPointResponseState) is not a
        /// named value.
        /// </summary>
        Success = 0x01,
        OpCodeNotSupported = 0x02,
        InvalidParameter = 0x03,
        OperationFailed = 0x04
    }
}
