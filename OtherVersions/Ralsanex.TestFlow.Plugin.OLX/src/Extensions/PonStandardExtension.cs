/*
 * Formats PON standards as localized names and trims a set of optical power results for display.
 * FilterPonResults removes entries from a clone rather than from the collection passed in. When
 * detection is on, it drops readings depending on how many Pon/None and Gpon entries are present,
 * and it always returns the remaining entries in reverse order.
 */
using Ralsanex.TestFlow.Plugin.OLX.Resources;
using Ralsanex.Otdr.PowerValue;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralsanex.TestFlow.Plugin.OLX.Extensions
{
    public class PonStandardExtension
    {
        private const int SINGLE_POWER_READING = 1;
        private const int DOUBLE_POWER_READING = 2;

        public string FormatPonStandard(PonStandard ponStandard)
        {
            var ponStandardName = string.Empty;
            // Any value not listed leaves the empty string.
            switch (ponStandard)
            {
                case PonStandard.None:
                    ponStandardName = string.Empty;
                    break;
                case PonStandard.Pon:
                    ponStandardName = Resources.Resources.Pon;
                    break;
                case PonStandard.Gpon:
                    ponStandardName = Resources.Resources.Gpon;
                    break;
                case PonStandard.XgsPon:
                    ponStandardName = Resources.Resources.XgsPon;
                    break;
                case PonStandard.RfVideo:
                    ponStandardName = Resources.Resources.RfVideo;
                    break;
            }

            return ponStandardName;
        }

        public List<OpmResult> FilterPonResults(OpmResultCollection opmResults, bool useDetectPon)
        {
            var clonedOpmResult = (OpmResultCollection)opmResults.Clone();
            if (useDetectPon)
            {
                // Counts the readings whose standard is Pon or None.
                var singlePowerReadingCount = clonedOpmResult.Where(x => x.PonStandard == PonStandard.Pon || x.PonStandard == PonStandard.None).Count();
                switch (singlePowerReadingCount)
                {
                    // With exactly one such reading, that reading is removed; with two, the entry
                    // at index 0 is removed whatever its standard; any other count removes
                    // nothing.
                    case SINGLE_POWER_READING:
                        clonedOpmResult.Remove(clonedOpmResult.First(x => x.PonStandard == PonStandard.Pon || x.PonStandard == PonStandard.None));
                        break;
                    case DOUBLE_POWER_READING:
                        clonedOpmResult.RemoveAt(0);
                        break;
                }

                var dualWavePowerReadingCount = clonedOpmResult.Where(x => x.PonStandard == PonStandard.Gpon).Count();
                // When exactly two Gpon readings remain, the entry at index 0 is removed again.
                if (dualWavePowerReadingCount == DOUBLE_POWER_READING)
                {
                    clonedOpmResult.RemoveAt(0);
                }
            }

            // Reversal also applies when detection is off, so [A, B, C] comes back as [C, B, A].
            return clonedOpmResult.Reverse().ToList();
        }
    }
}
