using Ralsanex.Olx.Core.Models.TestFlow;
using System;

namespace Ralsanex.Olx.Core.Models
{
    /// <summary>
    /// JobId, TestId and ResultId are strings that hold identifiers; DeviceContentCommand parses
    /// them as Guids.
    /// </summary>
    public interface ITestRecord : IShareable
    {
        Int32 Id { get; set; }
        /// <summary>
        /// Index of the test in the test flow matrix.
        /// </summary>
        Int32 TestIndex { get; set; }

        /// <summary>
        /// Always contains the JobId that is associated with this record on the logger.
        /// </summary>
        String JobId { get; set; }

        /// <summary>
        /// Always contains the TestId that is associated with this record on the logger.
        /// </summary>
        String TestId { get; set; }

        String ResultId { get; set; }

        MeasurementType Mode { get; set; }
        TestVerdict Verdict { get; set; }
        bool UseAdvisor { get; set; }
        Int32 AdvisorRating { get; set; }
        bool IsDefault();
    }

    /// <summary>
    /// The two flags track measurement sync and full-data sync separately, so a record can be
    /// half-synced.
    /// </summary>
    public interface ITestRecordUnsynchronized : ITestRecord, IShareable
    {
        Boolean MeasurementSynchronizedTFSBool { get; set; }
        Boolean FullDataSynchronizedTFSBool { get; set; }
    }

}
