/*
 * Turns a measurement's link elements into chart overview data. Each visible on-link element
 * becomes an overview element, placed by its fraction of the link length and marked with its
 * threshold verdict, selection, and suspect or optimizing flags. The measurement's optimize range
 * is scaled to the same 0 to 1 fraction. The method also records where the selected element lies
 * relative to the link start and end flags. ConvertPercentageToPosition does the reverse,
 * multiplying a fraction by the link length.
 */
using System.Collections.Generic;
using Ralsanex.Olm;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Otdr.Value;

namespace Ralsanex.Olx.Core
{
    /// <summary>
    /// Helper class to mediate between OLM and MooreCharts.Model.
    /// </summary>
    public static class OverviewUtilities
    {
        /// <summary>
        /// Builds the overview result element list from a <see cref="MeasureCore"/>.
        /// </summary>
        /// <param name="measureCore">Measurement.</param>
        /// <returns>MooreCharts overview result.</returns>
        public static OverviewResults BuildOverviewElementsList(MeasureCore measureCore)
        {
            // The result and its empty list are returned even when measureCore or its measurement
            // is null, so callers get an empty overview rather than null.
            OverviewResults result = new OverviewResults();
            result.ElementList = new List<OverviewElement>();

            if (measureCore != null && measureCore.OlmMeasurement != null)
            {
                result.MeasureInProgress = measureCore.OlmMeasurement.CompletionStatus == CompletionStatus.InProgress;
                // One validator built from the measurement gives the verdict for every element in
                // the loop.
                ThresholdsValidator thresholdsValidator = ThresholdsValidator.Create(measureCore.OlmMeasurement);

                // findStart becomes true at the first element flagged as link start, and
                // findBroken at the first flagged as link end; once set, both stay true for the
                // rest of the loop.
                bool findStart = false;
                bool findBroken = false;

                foreach (LinkElement olmLinkElement in measureCore.OlmMeasurement.LinkElements)
                {
                    bool isSelectedElement = olmLinkElement.Equals(measureCore.SelectedLinkElement);
                    // This is updated before the selection check below, so a selected element that
                    // itself carries the start flag is not reported as before the link start.
                    findStart |= ((olmLinkElement.Status & LinkElementStatus.OnLinkStart) == LinkElementStatus.OnLinkStart);
                    // Hidden elements and those not on the link get no overview element, but they
                    // still update the start and end tracking.
                    if (olmLinkElement.IsOnLink() && !olmLinkElement.Hidden)
                    {
                        double percentageLocation = 0;
                        // Start-flagged elements sit at 0 and end-flagged ones at 1; because the
                        // start test comes first, an element with both flags is placed at 0.
                        if ((olmLinkElement.Status & LinkElementStatus.OnLinkStart) == LinkElementStatus.OnLinkStart)
                        {//Start
                            percentageLocation = 0;
                        }
                        else if ((olmLinkElement.Status & LinkElementStatus.OnLinkEnd) == LinkElementStatus.OnLinkEnd)
                        {//Break
                            percentageLocation = 1.0;
                        }
                        else if ((olmLinkElement.Status & LinkElementStatus.OnLinkStart) == LinkElementStatus.OnLinkStart
                            && (olmLinkElement.Status & LinkElementStatus.OnLinkEnd) == LinkElementStatus.OnLinkEnd)
                        {
                            percentageLocation = 0;
                        }
                        else if (!double.IsNaN(olmLinkElement.Position)
                            && measureCore.OlmMeasurement.LinkLength != 0
                            && !double.IsNaN(measureCore.OlmMeasurement.LinkLength))
                        {
                            percentageLocation = olmLinkElement.Position / measureCore.OlmMeasurement.LinkLength;
                        }
                        OverviewElement element = new OverviewElement()
                        {
                            Location = olmLinkElement.Position,
                            LocationPercentage = percentageLocation,
                            IsSelected = isSelectedElement,
                            TestVerdict = thresholdsValidator.ValidateLinkElement(olmLinkElement).ToTestVerdict(),
                            ShowAsFail = olmLinkElement.Type == LinkElementType.PreExistingFailure
                        };

                        // An element has a splice value when any of its physical events has a
                        // non-NaN loss; the loop stops at the first one found.
                        bool hasSpliceValue = false;
                        foreach (OlmPhysicalEvent phyEvent in olmLinkElement.PhysicalEvents)
                        {
                            if (phyEvent != null
                                && phyEvent.PhysicalEvent != null
                                && !double.IsNaN(phyEvent.PhysicalEvent.Loss))
                            {
                                hasSpliceValue = true;
                                break;
                            }
                        }

                        // A remote-side dark fiber flag also counts as having a value, which keeps
                        // such elements from being marked suspect.
                        if (!hasSpliceValue
                            && (olmLinkElement.Status & LinkElementStatus.RemoteSideDarkFiber) == LinkElementStatus.RemoteSideDarkFiber)
                        {
                            hasSpliceValue = true;
                        }

                        // An element is suspect only while the measurement is in progress, when it
                        // has no value yet and lacks the Other status flag.
                        element.Suspect = (result.MeasureInProgress && !hasSpliceValue && !((olmLinkElement.Status & LinkElementStatus.Other) == LinkElementStatus.Other));

                        // Optimizing also needs the element's position to be inside the measure
                        // core's optimize range.
                        element.Optimizing = (element.Suspect && measureCore.IsInsideOptimizeRange(new Distance(olmLinkElement.Position)));
                        result.ElementList.Add(element);
                    }

                    // Both selection flags depend on the order of LinkElements, since they use
                    // only the start and end state seen so far.
                    if (isSelectedElement && !findStart)
                    {
                        result.SelectedItemIsBeforeLinkStart = true;
                    }
                    else if (isSelectedElement & findBroken)
                    {
                        result.SelectedItemIsAfterLinkStart = true;
                    }

                    // This is updated after the selection check, so only an end flag on an earlier
                    // element marks the selected one as after it.
                    findBroken = findBroken || ((olmLinkElement.Status & LinkElementStatus.OnLinkEnd) == LinkElementStatus.OnLinkEnd);
                }

                // A SplitterDetection measurement always reports the optimize phase as reached,
                // whatever the measure core says.
                result.OptimizePhaseReached = measureCore.OptimizePhaseReached;
                if (measureCore.OlmMeasurement.IsMeasurementType("SplitterDetection"))
                {
                    result.OptimizePhaseReached = true;
                }

                // Range fractions are computed only when both ends are set; a start below 0 is
                // clamped to 0, an end beyond the link length to 1, and otherwise each is divided
                // by the link length.
                if (measureCore.OptimizeRangeStart != null && measureCore.OptimizeRangeEnd != null)
                {
                    result.OptimizeRangeStartPercentage = measureCore.OptimizeRangeStart < 0 ? 0 : measureCore.OptimizeRangeStart / measureCore.OlmMeasurement.LinkLength;
                    result.OptimizeRangeEndPercentage = measureCore.OptimizeRangeEnd > measureCore.OlmMeasurement.LinkLength ? 1 : measureCore.OptimizeRangeEnd / measureCore.OlmMeasurement.LinkLength;
                }
            }

            return result;
        }

        /// <summary>
        /// Converts a percentage to a position on link.
        /// </summary>
        /// <param name="currentMeasureCore">Measurement model (<see cref="MeasureCore"/>).</param>
        /// <param name="percentage">Length in percentage.</param>
        /// <returns>Position on link for the percentage.</returns>
        public static double ConvertPercentageToPosition(MeasureCore currentMeasureCore, double percentage)
        {
            // NaN means no measurement is loaded; e.g. 0.25 on a 10000 link gives 2500, and the
            // percentage is not clamped.
            if (currentMeasureCore == null || currentMeasureCore.OlmMeasurement == null)
            {
                return double.NaN;
            }

            return currentMeasureCore.OlmMeasurement.LinkLength * percentage;
        }
    }
}
