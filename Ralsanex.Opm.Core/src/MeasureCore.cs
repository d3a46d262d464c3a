/*
 * Bundles one measurement with its report name, error code and test record for a result. The test
 * record is held in an Optional, and reading it falls back to a placeholder NestedTestRecord whose
 * fixed fields reject writes.
 */
using System;
using Ralsanex.Opm.Core.Utilities;

namespace Ralsanex.Opm.Core
{
	public sealed class MeasureCore
	{
		public OpmMeasurement OpmMeasurement { get; set; }

		public string ReportName { get; set; }

		public ResultCommandControlPointResponseState ErrorCode { get; set; }

	    private Optional<ITestRecord> testRecord;
	    public ITestRecord TestRecord
	    {
	        // DefaultTestRecord() is evaluated as an argument on every read, so each get builds a
	        // new placeholder even when a record is stored.
	        get => testRecord.OrElse(DefaultTestRecord());
	        set => testRecord = Optional<ITestRecord>.OfNullable(value);
	    }

        public MeasureCore(IOpmMeasurement opmMeasurement, ITestRecord testRecord)
		{
			// The as cast leaves OpmMeasurement null when the argument is not an OpmMeasurement.
			OpmMeasurement = opmMeasurement as OpmMeasurement;
            TestRecord = testRecord;

			ErrorCode = ResultCommandControlPointResponseState.Success;
		}

        private static ITestRecord DefaultTestRecord() => new NestedTestRecord();

	    /// <summary>
	    /// Fixed getters give neutral values and their setters throw NotSupportedException; only
	    /// the six auto-properties below can be written.
	    /// </summary>
	    private sealed class NestedTestRecord : ITestRecord, IShareable
	    {
	        public string Id
	        {
	            get => Guid.Empty.ToString();
                set => NotSupported();
	        }

	        public DateTime DateTime
	        {
	            // Read fresh each time, so two reads give different times.
	            get => DateTime.UtcNow;
                set => NotSupported();
	        }

	        public DateTime DateTimeWithTimeZone
	        {
	            get => DateTime.UtcNow;
                set => NotSupported();
	        }

	        public string TestId
	        {
	            get => string.Empty;
                set => NotSupported();
	        }

	        public float? StarRating
	        {
	            get => 0f;
                set => NotSupported();
	        }

	        public string Name
	        {
	            get => string.Empty;
                set => NotSupported();
	        }

	        public string Status
	        {
	            get => TestVerdict.None.ToString();
                set => NotSupported();
	        }

	        public string ResultId { get; set; }
	        public MeasurementType Mode { get; set; }
	        public DateTime Timestamp { get; set; }
	        public string File { get; set; }
	        public string Path { get; set; }
	        public string FileExtention { get; set; }

	        private static void NotSupported()
	        {
	            throw new NotSupportedException($"Default TestRecord cannot be set.");
	        }

	        /// <summary>
	        /// Ignores serialNumber and returns Path, which is null until set.
	        /// </summary>
	        public string RemotePath(string serialNumber) => Path;
	    }
	}
}
