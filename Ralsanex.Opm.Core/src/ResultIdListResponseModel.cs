using System.Collections.Generic;

namespace Ralsanex.Opm.Core
{
    /// <summary>
    /// The Responsemodel for a Get-Results request. 
    /// </summary>
    public class ResultIdListResponseModel
    {
        /// <summary>
        /// Gets or sets the list of resultIds.
        /// </summary>
        public List<string> Results { get; set; }
    }
}
