namespace Ralsanex.TestFlowMobile.SDK
{
    /// <summary>
    /// TA&amp;M Internal - a structure that represents an input test file.
    /// </summary>
    public class TestInputFile : TestFile
    {
        /// <summary>
        /// Gets or sets a value indicating whether [default] input file.
        /// </summary>
        public bool Default { get; set; }
    }
}
