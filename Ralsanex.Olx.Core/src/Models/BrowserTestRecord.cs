using System;

namespace Ralsanex.Olx.Core.Models
{
    /// <summary>
    ///     General defition of a IReportRecord.
    /// </summary>
    public class BrowserTestRecord
    {
        /// <summary>
        ///     Instanciate an IReportRecord.
        /// </summary>
        public BrowserTestRecord() {    }

        /// <summary>
        ///     Name value.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Date to display of the report in a string format.
        /// </summary>
        public DateTime DateTimeValue { get; set; }

        /// <summary>
        ///     Date to display of the report in a string format.
        /// </summary>
        public string DateTime { get; set; }

        /// <summary>
        ///     Decorative the report.
        /// </summary>
        public BrowserHeader Header { get; set; }

        /// <summary>
        ///     Status of the fiber link tested.
        /// </summary>
        public TestVerdict Verdict { get; set; }

        /// <summary>
        ///     Whether or not the link advisor was used.
        /// </summary>
        public bool UseAdvisor { get; set; }

        /// <summary>
        ///     Rating of the cable, if the advisor was used.
        /// </summary>
        public int? AdvisorRating { get; set; }
    }
}
