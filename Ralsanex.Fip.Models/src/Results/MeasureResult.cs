/*
 * Holds an analysis result as plain data: the measure's error flag and its zones, then each zone's
 * names, sizes text, which analyses ran, and the scratch and defect criteria, each with threshold
 * text, count and pass flag.
 */
using System.Collections.Generic;

namespace Ralsanex.Fip.Models.Results
{
    public class MeasureResult
    {
        public bool AnalysisError { get; set; }

        /// <summary>
        /// Left null until someone assigns it, since the property has no initializer.
        /// </summary>
        public IEnumerable<ZoneResult> Zones { get; set; }
    }

    public class ZoneResult
    {
        public string Name { get; set; }

        public string AbreviatedName { get; set; }

        public string ZoneSizes { get; set; }

        public bool IsScratchesAnalysisActive { get; set; }

        public bool IsDefectsAnalysisActive { get; set; }

        public ImperfectionResult[] Scratches { get; set; }

        public ImperfectionResult[] Defects { get; set; }
    }

    public class ImperfectionResult
    {
        public string Criterion { get; set; }

        public string Threshold { get; set; }

        /// <summary>
        /// -1 when nothing was counted.
        /// </summary>
        public int Count { get; set; }

        public bool Pass { get; set; }
    }
}
