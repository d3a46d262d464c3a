using System.Collections.Generic;

namespace Ralsanex.Opm.Core
{
    /// <summary>
    /// Encapsulates summary response information.
    /// </summary>
    public class SummaryResponseModel
    {
        /// <summary>
        /// Represents the schema.
        /// </summary>
        public string Schema { get; set; }

        /// <summary>
        /// Gets or sets the test records.
        /// </summary>
        public List<TestRecord> Results { get; set; }
    }
}
