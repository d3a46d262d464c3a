namespace Ralsanex.TestFlowMobile.SDK
{
    using System;

    /// <summary>
    /// EventArgs with additional data regarding a <seealso cref="TestEventArgs"/>.
    /// </summary>
    public class TestAttentionEventArgs : TestEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestAttentionEventArgs"/> class.
        /// </summary>
        /// <param name="uniqueId">
        /// The unique identifier.
        /// </param>
        /// <param name="requested">
        /// Requesting state.
        /// </param>
        public TestAttentionEventArgs(Guid uniqueId, bool requested) : base(uniqueId)
        {
            // Set once here and read-only afterwards, so one instance carries one requesting
            // state; the flag tells whether attention was requested for the test named by
            // TestUniqueId.
            this.Requested = requested;
        }

        /// <summary>
        /// Gets the requesting state of the test attention.
        /// </summary>
        public bool Requested { get; private set; }
    }
}
