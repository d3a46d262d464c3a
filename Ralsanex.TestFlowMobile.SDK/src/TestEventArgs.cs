namespace Ralsanex.TestFlowMobile.SDK
{
    using System;

    /// <summary>
    /// EventArgs with additional data regarding a test update.
    /// </summary>
    public class TestEventArgs : EventArgs
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="TestEventArgs"/> class.
        /// </summary>
        /// <param name="testUniqueId">The test unique identifier.</param>
        public TestEventArgs(Guid testUniqueId)
		{
			// Fixed at construction because the setter is private; derived args such as
			// TestAttentionEventArgs set it through this base constructor.
			this.TestUniqueId = testUniqueId;
		}

        /// <summary>
        /// Gets the unique identifier of the updated test.
        /// </summary>
        public Guid TestUniqueId
		{
			get;
			private set;
		}
	}
}
