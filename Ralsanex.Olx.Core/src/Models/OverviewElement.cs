using Ralsanex.Kernos;
using Ralsanex.Otdr.Value;

namespace Ralsanex.Olx.Core.Models
{
    /// <summary>
    /// Represents an element to be shown on the overview screen
    /// </summary>
    public class OverviewElement
    {
        /// <summary>
        /// The location of this elemnent in the overview.
        /// It's a percentage value ranging from 0 to 100 % - where 0 is the result Fibre Start and 100 is the result Fibre End
        /// </summary>
        public double LocationPercentage { get; set; }

        /// <summary>
        /// True if this element should be shown as selected (i.e. currently displaying it's details)
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// The verdict of this test
        /// </summary>
        public TestVerdict TestVerdict { get; set; }

        /// <summary>
        /// True if this element should be shown as a failed element. If TRUE, the element will be drawn in FAIL colours
        /// </summary>
        public bool ShowAsFail { get; set; }

        /// <summary>
        /// True if this element should be shown as suspect. If TRUE, the element will be rendered in suspect colours
        /// </summary>
        public bool Suspect { get; set; }

        /// <summary>        
        /// True if this element is currently being optimized
        /// </summary>
        public bool Optimizing { get; set; }

        /// <summary>
        /// If the overview element is derived from a PerformedTest object, this will show the Location value. Otherwise it will be zero and unused.
        /// </summary>
        public double Location { get; set; }
    }
}
