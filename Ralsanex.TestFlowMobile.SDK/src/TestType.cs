namespace Ralsanex.TestFlowMobile.SDK
{
    /// <summary>
    /// A structure that represents the type of a test, represented by test properties.
    /// </summary>
    public class TestType
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TestType" /> class.
        /// </summary>
        /// <param name="name">The name of the Test Type.</param>
        public TestType(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Gets the name of the Test Type.
        /// </summary>
        public string Name { get; private set; }
    }
}
