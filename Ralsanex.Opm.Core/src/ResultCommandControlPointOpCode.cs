/*
 * Byte opcodes for the result command control point; values are not contiguous.
 */
namespace Ralsanex.Opm.Core
{
    public enum ResultCommandControlPointOpCode : byte
    {
        GetResultById = 0x01,
        GetResultSummaryByIdList = 0x02,
        ResponseCode = 0x20,
        GetResultIDsByIndexRange = 0x05
    }
}
