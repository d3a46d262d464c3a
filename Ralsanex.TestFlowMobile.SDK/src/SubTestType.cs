namespace Ralsanex.TestFlowMobile.SDK
{
    /// <summary>
    /// A structure that represents an Parent-Child type of a Test, represented by test properties .
    /// </summary>
    public class SubTestType : TestType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SubTestType" /> class.
        /// </summary>
        /// <param name="name">The name of the Child Test Type.</param>
        public SubTestType(string name) : base(name)
        {
        }

        /// <summary>
        /// Gets or sets the Parent Test Type of Test Case.
        /// </summary>
        public TestType ParentTestType { get; set; }
    }
}
