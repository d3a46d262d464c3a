namespace Ralsanex.TestFlowMobile.SDK
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// A structure that represents a test properties.
	/// </summary>
	public class TestProperties
    {
        /// <summary>
        /// Gets or sets the unique identifier of the test in the table storage.
        /// </summary>
        public Guid UniqueId
		{
			get;
			set;
		}

        /// <summary>
        /// Gets or sets the test type.
        /// </summary>
        public TestType TestType
		{
			// Typed as TestType, so a SubTestType instance can also be assigned here.
			get;
			set;
		}

        /// <summary>
        /// Gets or sets the child test type.
        /// </summary>
        public TestType SubTestType
        {
            // Declared as TestType rather than SubTestType, so any TestType is accepted and the
            // link to a parent exists only when a SubTestType instance is stored.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the test name.
        /// </summary>
        public string DisplayName
		{
			get;
			set;
		}

        /// <summary>
        /// Gets or sets the Test Identifiers.
        /// </summary>
        public List<KeyValuePair<string, string>> Identifiers
        {
            // Nothing here creates this list, so it stays null until assigned; callers should
            // check for null before adding pairs.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the GPS position.
        /// </summary>
        public GeoLocation GeoLocation
		{
			get;
			set;
		}

        /// <summary>
        /// Gets or sets the test input files.
        /// </summary>
        public IList<TestInputFile> InputFiles
		{
			get;
			set;
		}

        /// <summary>
        /// Gets or sets the test results.
        /// </summary>
        public TestResults Results
		{
			get;
			set;
		}
    }
}
