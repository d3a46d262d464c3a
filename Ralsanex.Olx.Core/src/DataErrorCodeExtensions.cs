/*
 * Tells whether a data error code means success by comparing it with DataErrorCode.Success.
 */
namespace Ralsanex.Olx.Core
{
    public static class DataErrorCodeExtensions
    {
        public static bool IsSuccess(this DataErrorCode errorCode)
        {
            return errorCode == DataErrorCode.Success;
        }
    }
}
