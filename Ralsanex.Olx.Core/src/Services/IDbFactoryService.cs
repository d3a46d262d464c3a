/*
 * Creates record instances behind interfaces, so callers never name the concrete database types;
 * one overload takes an existing ITestRecord.
 */
using Ralsanex.Olx.Core.Models;

namespace Ralsanex.Olx.Core.Services
{
    public interface IDbFactoryService
    {
        ITestRecord CreateTestRecord();

        ITestRecordUnsynchronized CreateTestRecordUnsynchronized();

        ITestRecordUnsynchronized CreateTestRecordUnsynchronized(ITestRecord testRecord);

        ISettingRecord CreateSettingRecord();
    }
}
