namespace Ralsanex.TestFlowMobile.SDK
{
    using System.Collections.Generic;

    /// <summary>
    /// A structure that represents a test file.
    /// </summary>
    public class TestFile
    {
        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Gets or sets any tiles that would be useful for display purposes.
        /// </summary>
        public Dictionary<string, string> Metadata { get; set; }
    }
}
