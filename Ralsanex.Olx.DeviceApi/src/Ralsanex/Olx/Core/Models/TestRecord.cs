using System;
using System.Collections.Generic;
using System.Globalization;
using Ralsanex.Olx.Core.Models.TestFlow;
using Newtonsoft.Json;

namespace Ralsanex.Olx.Core.Models
{
	/// <summary>
	/// Class TestRecord.
	/// Implements the <see cref="ITestRecord" />
	/// </summary>
	/// <seealso cref="ITestRecord" />
	[Serializable]
	internal class TestRecord : ITestRecord, IShareable
	{
		/// <summary>
		/// Bit in Flags that backs UseAdvisor; other bits of Flags are kept as they are when it is
		/// toggled.
		/// </summary>
		private const int FlagUseAdvisor = 0x02;

		private DateTime timestamp;

		/// <summary>
		/// Initializes a new instance of the <see cref="TestRecord"/> class. for serialization
		/// </summary>
		public TestRecord()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TestRecord"/> class.
		/// </summary>
		/// <param name="tr">The tr.</param>
		public TestRecord(ITestRecord tr)
		{
			Id = tr.Id;
			Timestamp = tr.Timestamp;
			JobId = tr.JobId;
			TestId = tr.TestId;
			ResultId = tr.ResultId;
			File = tr.File;
			Name = tr.Name;
			Mode = tr.Mode;
			Verdict = tr.Verdict;
			TestIndex = tr.TestIndex;
			// Only sets or clears the advisor bit, so any other bits in Flags stay at zero for a
			// copied record.
			ToggleFlags(tr.UseAdvisor, FlagUseAdvisor);
			AdvisorRating = tr.AdvisorRating;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TestRecord"/> class.
		/// </summary>
		/// <param name="test">The test.</param>
		public TestRecord(Test test)
		{
			TestId = test.TestId.ToString();
			ResultId = test.ResultId.ToString();
			Verdict = test.Verdict;
			Name = test.Name;
			// A test without a result time gives DateTime.MinValue, which the Timestamp setter
			// then marks as UTC.
			Timestamp = test.ResultDateTime.GetValueOrDefault();

			// UseAdvisor is only switched on here; with no rating the flag stays clear and
			// AdvisorRating stays 0.
			if (test.AdvisorRating != null)
			{
				UseAdvisor = true;
				AdvisorRating = test.AdvisorRating.Value;
			}
		}

		/// <summary>
		/// Identification of job in local database
		/// </summary>
		/// <value>The test identifier.</value>
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the index of the test, number in measurement job
		/// </summary>
		[JsonIgnore]
		public int TestIndex { get; set; }

		/// <summary>
		/// Date/time when test measurement is performed.
		/// </summary>
		public DateTime Timestamp
		{
			get => timestamp;
			set
			{
				// Unspecified values, as from a default or a deserialized string without offset,
				// are taken as UTC; Local and Utc values are kept unchanged.
				if (value.Kind == DateTimeKind.Unspecified)
				{
					value = DateTime.SpecifyKind(value, DateTimeKind.Utc);
				}

				timestamp = value;
			}
		}

		/// <summary>
		/// Job that this record belongs to
		/// </summary>
		/// <value>The job.</value>
		public string JobId { get; set; }

		/// <summary>
		/// Gets or sets external identification
		/// </summary>
		/// <value>The test identifier.</value>
		public string TestId { get; set; }

		/// <summary>
		/// Gets or sets the test result id.
		/// </summary>
		/// <value>The test result identifier.</value>
		public string ResultId { get; set; }

		/// <summary>
		/// Path of the actual test record file
		/// </summary>
		/// <value>The file.</value>
		[JsonIgnore]
		public string File { get; set; }

		/// <summary>
		/// Name of test
		/// </summary>
		/// <value>The name.</value>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the mode.
		/// </summary>
		/// <value>The mode.</value>
		public MeasurementType Mode { get; set; }

		/// <summary>
		/// Gets or sets the type of verdict for this test
		/// </summary>
		/// <value>The result.</value>
		public TestVerdict Verdict { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="TestRecord" /> is advisor.
		/// </summary>
		/// <value><c>true</c> if advisor; otherwise, <c>false</c>.</value>
		[JsonIgnore]
		public bool UseAdvisor
		{
			get => (Flags & FlagUseAdvisor) != 0;
			set => ToggleFlags(value, FlagUseAdvisor);
		}

		/// <summary>
		/// Gets or sets the advisor rating.
		/// </summary>
		/// <value>The advisor rating.</value>
		public int AdvisorRating { get; set; }

		/// <summary>
		/// Gets or sets the flags.
		/// </summary>
		/// <value>The flags.</value>
		public int Flags { get; set; }

		/// <summary>
		/// Gets or sets the path.
		/// </summary>
		/// <value>The path.</value>
		public string Path { get; set; }

		/// <summary>
		/// Gets or sets the file extention.
		/// </summary>
		/// <value>The file extention.</value>
		public string FileExtention { get; set; }

		/// <summary>
		/// Determines whether this instance is default.
		/// </summary>
		/// <returns><c>true</c> if this instance is default; otherwise, <c>false</c>.</returns>
		public bool IsDefault() => false;

		/// <summary>
		/// Sets the given bits when set is true, otherwise clears them, leaving all other bits
		/// untouched.
		/// </summary>
		private void ToggleFlags(bool set, int flags)
		{
			if (set)
			{
				Flags |= flags;
			}
			else
			{
				Flags &= ~flags;
			}
		}

		/// <summary>
		/// Remotes the path.
		/// </summary>
		/// <param name="serialNumber">The serial.</param>
		/// <returns>System.String.</returns>
		public string RemotePath(string serialNumber) => string.Format(CultureInfo.InvariantCulture, "{0}/{1:yyyy-MM-dd}/{2}_{1:yyyyMMdd}_{1:HHmmss}.{3}", serialNumber, Timestamp, Name, FileExtention);
	}
}
