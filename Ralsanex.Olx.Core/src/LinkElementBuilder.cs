/*
 * Builds a LinkElementCore display model for one element of a link measurement: either the
 * selected top level element or one sub element of a parent. Both public methods take the previous
 * and next neighbours from the current measure and hand everything to InternalBuild, which holds
 * all the logic and keeps no state between calls. When a measurement is given, InternalBuild first
 * numbers the element among its visible peers and takes its threshold verdict. It then picks left,
 * center and right images from the element's type, link status, neighbours and sub element
 * position. Unless a top level element has no neighbours at all, it finally formats the distances
 * to both neighbours.
 */
using System;
using System.Linq;
using Ralsanex.Olm;
using Ralsanex.Olx.Core.Models;
using Ralsanex.Olx.Core.Properties;
using Ralsanex.Otdr.Value;

namespace Ralsanex.Olx.Core
{
    #region LinkElementBuilder

    /// <summary>
    ///  Helper class to convert LinkElement to a MapLinkElement from the MooreCharts.Model.
    /// </summary>
    public static class LinkElementBuilder
    {
        /// <summary>
        /// Builds the selected <see cref="LinkElement"/>.
        /// </summary>
        /// <param name="currentMeasure"></param>
        /// <param name="thresholdsValidator"></param>
        /// <returns></returns>
        public static LinkElementCore BuildSelectedLinkElement(MeasureCore currentMeasure, ThresholdsValidator thresholdsValidator)
        {
            // Previous and next neighbours come from the measurement's current selection, so they
            // describe the selected element's surroundings.
            return InternalBuild(currentMeasure.OlmMeasurement, currentMeasure.SelectedLinkElement, currentMeasure.PreviousElement, currentMeasure.NextElement, null, thresholdsValidator);
        }

        /// <summary>
        /// Builds a Sub <see cref="LinkElement"/>.
        /// </summary>
        /// <param name="currentMeasure"></param>
        /// <param name="parentLinkElement"></param>
        /// <param name="subLinkElement"></param>
        /// <param name="thresholdsValidator"></param>
        /// <returns></returns>
        public static LinkElementCore BuildSubLinkElement(MeasureCore currentMeasure, LinkElement parentLinkElement, SubLinkElement subLinkElement, ThresholdsValidator thresholdsValidator)
        {
            // The neighbours passed here are those of the selected element, not of the sub
            // element, so left and right images can only use them together with the first and last
            // sub element flags.
            return InternalBuild(currentMeasure.OlmMeasurement, subLinkElement, currentMeasure.PreviousElement, currentMeasure.NextElement, parentLinkElement, thresholdsValidator);
        }

        /// <summary>
        /// Returns null when linkElement is null. Numbering, verdict and text info are filled only
        /// when olmMeasurement is not null; icons and distances are filled even without a
        /// measurement.
        /// </summary>
        private static LinkElementCore InternalBuild(OlmMeasurement olmMeasurement, BaseLinkElement linkElement, BaseLinkElement previousLinkElement, BaseLinkElement nextLinkElement, LinkElement parentLinkElement, ThresholdsValidator thresholdsValidator)
        {
            // The parameters are copied into locals of the same type, so the rest of the method
            // can use linkElement and OlmLinkElement interchangeably; both refer to the same
            // object.
            BaseLinkElement OlmLinkElement = linkElement;
            BaseLinkElement OlmPreviousLinkElement = previousLinkElement;
            BaseLinkElement OlmNextLinkElement = nextLinkElement;

            // Stays null when no element is given, which is the only case where the caller
            // receives null.
            LinkElementCore LinkElementCore = null;

            if (OlmLinkElement != null)
            {
                LinkElementCore = new LinkElementCore();

                // At most one of these casts succeeds. The later branches test which one did to
                // tell a top level element from a sub element; if the element is neither type,
                // both stay null and only the type-based images apply.
                LinkElement olmLinkElement = OlmLinkElement as LinkElement;
                SubLinkElement olmSubElement = OlmLinkElement as SubLinkElement;

                // These flags are set only in the sub element branch, which needs a measurement.
                // Without one, a sub element is treated as neither first nor last when its side
                // images are chosen.
                bool isFirstSubLink = false;
                bool isLastSubLink = false;

                // OlmStartFiber ends up holding the first visible element flagged OnLinkEnd, and
                // OlmEndFiber the last restart point. Both stay null for sub elements and when
                // there is no measurement.
                BaseLinkElement OlmStartFiber = null;
                BaseLinkElement OlmEndFiber = null;

                if (olmMeasurement != null)
                {
                    if (olmLinkElement != null)
                    {
                        int currentElementNumber = 0;
                        int linkElementsNumber = 0;
                        BaseLinkElement currentStartElement = null;

                        // Walks visible top level elements in order. Counting starts at the first
                        // element flagged OnLinkStart and stops after the first element flagged
                        // OnLinkEnd, so the count covers only the tested section of the link.
                        // Example: with hidden elements skipped, if elements 2 to 5 lie between
                        // start and end and the selected one is the fourth of them, the text
                        // becomes "3/4".
                        foreach (var curLinkElement in olmMeasurement.LinkElements.GetLinkElementsEnumerator(true, false))
                        {
                            // Entries that are not LinkElement instances are skipped entirely, so
                            // they neither count toward the numbering nor mark a restart point.
                            var localCurLinkElement = curLinkElement as LinkElement;
                            if (localCurLinkElement != null)
                            {
                                if (localCurLinkElement.Type == LinkElementType.RestartPoint)
                                {
                                    // Restart points are recorded even when hidden; the last one
                                    // seen decides how the left image is drawn when there are no
                                    // neighbours.
                                    OlmEndFiber = localCurLinkElement;
                                }

                                if (!localCurLinkElement.Hidden)
                                {
                                    //Compare By reference address
                                    bool isSameLinkElement = localCurLinkElement.Equals(OlmLinkElement);
                                    // A later OnLinkStart element only replaces
                                    // currentStartElement. The count keeps running from the first
                                    // start found, and once OlmStartFiber is set the loop keeps
                                    // walking without counting.
                                    if ((localCurLinkElement.Status & LinkElementStatus.OnLinkStart) == LinkElementStatus.OnLinkStart)
                                    {
                                        currentStartElement = localCurLinkElement;
                                    }

                                    // The element carrying OnLinkEnd is still counted because
                                    // OlmStartFiber is set only after this check.
                                    if (currentStartElement != null && OlmStartFiber == null)
                                    {
                                        linkElementsNumber++;
                                        if (isSameLinkElement)
                                        {
                                            // Stays 0 when the element lies outside the tested
                                            // section, giving text such as "0/4" if the element is
                                            // still on link.
                                            currentElementNumber = linkElementsNumber;
                                        }
                                    }

                                    // Because the loop does not break here, later restart points
                                    // are still recorded in OlmEndFiber after the end of link is
                                    // reached.
                                    if ((localCurLinkElement.Status & LinkElementStatus.OnLinkEnd) == LinkElementStatus.OnLinkEnd)
                                    {
                                        OlmStartFiber = localCurLinkElement;
                                    }
                                }
                            }
                        }

                        // The verdict comes from the thresholds validator, so thresholdsValidator
                        // must not be null whenever a measurement is given.
                        LinkElementCore.TestVerdict = thresholdsValidator.ValidateLinkElement(olmLinkElement).ToTestVerdict();
                        // Only visible, on-link elements get a position number; an element with no
                        // previous neighbour otherwise gets the OX1 label instead.
                        if (!linkElement.Hidden
                            && linkElement.IsOnLink())
                        {
                            // Example: the tested section holds four visible elements and the
                            // selected one is the second, so currentElementNumber is 2 and the
                            // text is "2/4".
                            LinkElementCore.TextInfo = string.Format("{0}/{1}", currentElementNumber, linkElementsNumber);
                        }
                        else if (OlmPreviousLinkElement == null)
                        {
                            LinkElementCore.TextInfo = Resources.OX1;
                        }

                        // The Changed flag is copied only for top level elements; sub elements
                        // keep the default value.
                        LinkElementCore.Changed = olmLinkElement.Changed;
                        if (linkElement.Type == LinkElementType.Splitter)
                        {
                            LinkElementCore.SplitterRatio = linkElement.SplitterRatio;
                        }

                        // LinkReports is read without a null check, so it must be present on every
                        // top level element built with a measurement.
                        LinkElementCore.HasDiagnosis = linkElement.LinkReports.Count > 0;
                    }
                    else if (olmSubElement != null)
                    {
                        int currentElementNumber = 0;
                        // Starts from the full count and subtracts each hidden sub element, so the
                        // total and the position both count visible entries only.
                        int linkElementsNumber = parentLinkElement.SubLinkElements.Count;

                        int currentSubElementNumber = 0;
                        // parentLinkElement is dereferenced here without a check, so
                        // BuildSubLinkElement must be given a parent whenever a measurement
                        // exists.
                        for (int i = 0; i < parentLinkElement.SubLinkElements.Count; i++)
                        {
                            SubLinkElement curElement = parentLinkElement.SubLinkElements[i];

                            if (curElement.Hidden == false)
                            {
                                // Example: for sub elements [visible, hidden, visible, visible]
                                // with the selected one third in the list, the position becomes 2
                                // and the total 4 - 1 = 3, giving "2/3", neither first nor last.
                                currentSubElementNumber++;

                                if (curElement == linkElement)
                                {
                                    // If the element is never matched, the position stays 0. It is
                                    // then not first, and it counts as last only if every sub
                                    // element is hidden, since the total is then also 0.
                                    currentElementNumber = currentSubElementNumber;
                                }
                            }
                            else
                            {
                                linkElementsNumber--;
                            }
                        }

                        // Both flags decide below whether a sub element borrows the selected
                        // element's neighbours or draws segments from its own on-link state.
                        isFirstSubLink = currentElementNumber == 1;
                        // With a single visible sub element, it is both first and last.
                        isLastSubLink = currentElementNumber == linkElementsNumber;

                        // Sub elements are validated together with their parent, unlike top level
                        // elements, which are validated alone.
                        LinkElementCore.TestVerdict = thresholdsValidator.ValidateSubLinkElement(parentLinkElement, olmSubElement).ToTestVerdict();
                        // A lone visible sub element gets no "1/1" text.
                        if (linkElementsNumber > 1)
                        {
                            LinkElementCore.TextInfo = string.Format("{0}/{1}", currentElementNumber, linkElementsNumber);
                        }

                        if (olmSubElement.Type == LinkElementType.Splitter)
                        {
                            LinkElementCore.SplitterRatio = olmSubElement.SplitterRatio;
                        }
                    }
                }

                // This check runs even without a measurement. ShowAsFail can also be set later by
                // a visible pre-existing failure among the sub elements.
                if (linkElement.Type == LinkElementType.PreExistingFailure)
                {
                    LinkElementCore.ShowAsFail = true;
                }

                // When this is false, nothing below the no-neighbour block runs: no A/B markers,
                // no segments, no type icon, and both distance strings keep their default value on
                // the new object.
                bool showSideImages = true;

                // With no neighbours at all, side images are suppressed for top level elements;
                // sub elements reset left and right images and still draw them from their first
                // and last position.
                if (OlmPreviousLinkElement == null
                    && OlmNextLinkElement == null)
                {
                    showSideImages = false;

                    // A restart point on the link makes the start drawn cropped and followed by a
                    // connected fiber.
                    if (OlmEndFiber != null)
                    {
                        // OlmEndFiber is only ever set by the top level walk, so sub elements
                        // always take the plain OX1 branch here before their images are reset
                        // below.
                        LinkElementCore.ImagesLeft |= LinkElementLeftRightImages.OX1Cropped;
                        LinkElementCore.ImagesRight |= LinkElementLeftRightImages.Connector_On | LinkElementLeftRightImages.Fiber_On;
                    }
                    else
                    {
                        LinkElementCore.ImagesLeft |= LinkElementLeftRightImages.OX1;
                    }
                    // The same unknown icon is added later only when side images are shown. This
                    // covers a top level element with several visible sub elements and no
                    // neighbours.
                    if (olmLinkElement != null
                        && olmLinkElement.SubLinkElements.Count > 0
                        && olmLinkElement.NumberOfVisibleSubElements() > 1)
                    {
                        LinkElementCore.ImagesCenter |= (linkElement.IsOnLink()
                            ? LinkElementCenterImages.Unknown_On
                            : LinkElementCenterImages.Unknown_Off);
                    }
                    if (olmSubElement != null)
                    {
                        // This discards the OX1 or restart images just set, so a sub element
                        // starts from empty sides and builds them in the block below.
                        LinkElementCore.ImagesLeft = LinkElementLeftRightImages.None;
                        LinkElementCore.ImagesRight = LinkElementLeftRightImages.None;
                        showSideImages = true;
                    }
                }

                if (showSideImages)
                {
                    // Example: with both OnLinkStart and OnLinkEnd set, only AB is added; with
                    // just one of them, A or B is added; with neither, no marker is added.
                    if ((linkElement.Status & (LinkElementStatus.OnLinkStart | LinkElementStatus.OnLinkEnd)) == (LinkElementStatus.OnLinkStart | LinkElementStatus.OnLinkEnd))
                    {
                        LinkElementCore.ImagesCenter |= LinkElementCenterImages.AB;
                    }
                    else if ((linkElement.Status & LinkElementStatus.OnLinkStart) == LinkElementStatus.OnLinkStart)
                    {
                        LinkElementCore.ImagesCenter |= LinkElementCenterImages.A;
                    }
                    else if ((linkElement.Status & LinkElementStatus.OnLinkEnd) == LinkElementStatus.OnLinkEnd)
                    {
                        LinkElementCore.ImagesCenter |= LinkElementCenterImages.B;
                    }

                    // The single | is a non-short-circuit boolean OR. Both sides are plain values,
                    // so the result equals ||: a top level element, or the first visible sub
                    // element, with no previous neighbour starts with the cropped OX1 image.
                    if (OlmPreviousLinkElement == null
                        && (olmLinkElement != null | isFirstSubLink))
                    {
                        LinkElementCore.ImagesLeft |= LinkElementLeftRightImages.OX1Cropped;
                    }

                    // Only these four types get connector and fiber segments on their sides. Other
                    // types get side images only from the OX1 and Connector cases elsewhere.
                    if (linkElement.Type == LinkElementType.Connector
                        || linkElement.Type == LinkElementType.Fiber
                        || linkElement.Type == LinkElementType.Splitter
                        || linkElement.Type == LinkElementType.PreExistingFailure)
                    {
                        // A segment is drawn as on only when both this element and its neighbour
                        // are on link.
                        if (OlmPreviousLinkElement != null
                            && !(OlmLinkElement is SubLinkElement && !isFirstSubLink))
                        {
                            LinkElementCore.ImagesLeft |= (linkElement.IsOnLink() && OlmPreviousLinkElement.IsOnLink()
                                                              ? LinkElementLeftRightImages.Connector_On | LinkElementLeftRightImages.Fiber_On
                                                              : LinkElementLeftRightImages.Connector_Off | LinkElementLeftRightImages.Fiber_Off);
                        }
                        else if (OlmLinkElement is SubLinkElement
                                && !isFirstSubLink)
                        {
                            // For an inner sub element, the left segment follows only its own
                            // on-link state, because the previous neighbour of the selected
                            // element is not adjacent to it.
                            LinkElementCore.ImagesLeft |= linkElement.IsOnLink()
                                                              ? LinkElementLeftRightImages.Connector_On | LinkElementLeftRightImages.Fiber_On
                                                              : LinkElementLeftRightImages.Connector_Off | LinkElementLeftRightImages.Fiber_Off;
                        }

                        if (OlmNextLinkElement != null)
                        {
                            // An inner sub element likewise ignores the next neighbour, so only
                            // the last sub element and top level elements compare on-link states
                            // to the right.
                            if (OlmLinkElement is SubLinkElement
                                && !isLastSubLink)
                            {
                                LinkElementCore.ImagesRight |= linkElement.IsOnLink()
                                                                   ? LinkElementLeftRightImages.Connector_On | LinkElementLeftRightImages.Fiber_On
                                                                   : LinkElementLeftRightImages.Connector_Off | LinkElementLeftRightImages.Fiber_Off;
                            }
                            else
                            {
                                LinkElementCore.ImagesRight |= linkElement.IsOnLink()
                                                                   && OlmNextLinkElement.IsOnLink()
                                                                       ? LinkElementLeftRightImages.Connector_On | LinkElementLeftRightImages.Fiber_On
                                                                       : LinkElementLeftRightImages.Connector_Off | LinkElementLeftRightImages.Fiber_Off;
                            }
                        }
                        else
                        {
                            // At the far end, a top level element draws no right segment; the last
                            // sub element draws one unless its remote side is dark fiber.
                            bool showRemoteEndConnectorImage = false;
                            if (OlmLinkElement is SubLinkElement)
                            {
                                if (isLastSubLink)
                                {
                                    // Example: the last visible sub element with
                                    // RemoteSideDarkFiber set gets no right segment; without that
                                    // flag it gets one drawn on or off by its own state.
                                    if ((olmSubElement.Status & LinkElementStatus.RemoteSideDarkFiber) != LinkElementStatus.RemoteSideDarkFiber)
                                    {
                                        showRemoteEndConnectorImage = true;
                                    }
                                }
                                else
                                {
                                    showRemoteEndConnectorImage = true;
                                }
                            }

                            if (showRemoteEndConnectorImage)
                            {
                                LinkElementCore.ImagesRight |= linkElement.IsOnLink()
                                                                   ? LinkElementLeftRightImages.Connector_On | LinkElementLeftRightImages.Fiber_On
                                                                   : LinkElementLeftRightImages.Connector_Off | LinkElementLeftRightImages.Fiber_Off;
                            }
                        }
                    }

                    // Counts visible sub elements. More than one replaces the type icon with the
                    // unknown icon, and any visible pre-existing failure not flagged Other marks
                    // the whole element as failing.
                    int connectionCount = 0;
                    // This loop also reaches top level elements that have neighbours, so a
                    // pre-existing failure hidden inside a sub element list can still mark the
                    // parent as failing.
                    if (olmLinkElement != null && olmLinkElement.SubLinkElements.Count > 0)
                    {
                        foreach (SubLinkElement curSubLinkElement in olmLinkElement.SubLinkElements)
                        {
                            if (curSubLinkElement.Hidden == false)
                            {
                                connectionCount++;
                            }

                            if (curSubLinkElement.Type == LinkElementType.PreExistingFailure && curSubLinkElement.Hidden == false)
                            {
                                if ((curSubLinkElement.Status & LinkElementStatus.Other) != LinkElementStatus.Other)
                                {
                                    LinkElementCore.ShowAsFail = true;
                                }
                            }
                        }
                    }

                    // Example: three visible sub elements give a count of 3, so the unknown icon
                    // is used and the type switch below, including the connector side images, is
                    // skipped.
                    if (connectionCount > 1)
                    {
                        LinkElementCore.ImagesCenter |= (linkElement.IsOnLink()
                            ? LinkElementCenterImages.Unknown_On
                            : LinkElementCenterImages.Unknown_Off);
                    }
                    else
                    {
                        // Image flags are combined with |=, so the connector side images here add
                        // to any segment images already set above instead of replacing them.
                        switch (linkElement.Type)
                        {
                            case LinkElementType.Connector:
                                // The left connector appears when there is a previous element, or
                                // for a sub element that is not first, whose left side is another
                                // sub element.
                                if (OlmPreviousLinkElement != null || (olmSubElement != null && isFirstSubLink == false))
                                {
                                    LinkElementCore.ImagesLeft |= (linkElement.IsOnLink()
                                                                      ? LinkElementLeftRightImages.Connector_On
                                                                      : LinkElementLeftRightImages.Connector_Off);
                                }

                                // The final clause draws a right connector when no end of link was
                                // found and there is no next element.
                                if (OlmNextLinkElement != null || ((olmSubElement != null && isLastSubLink == false) || (OlmStartFiber == null && OlmNextLinkElement == null)))
                                {
                                    LinkElementCore.ImagesRight |= (linkElement.IsOnLink()
                                                              ? LinkElementLeftRightImages.Connector_On
                                                              : LinkElementLeftRightImages.Connector_Off);
                                }

                                // Example: a top level connector with a previous element, no next
                                // element and an end of link found gets no bulkhead icon, because
                                // every clause of the condition is false.
                                if ((OlmPreviousLinkElement != null
                                    && OlmNextLinkElement != null)
                                    || (olmSubElement != null
                                    && (isLastSubLink == false
                                        || OlmNextLinkElement != null))
                                    || (OlmStartFiber == null
                                    && OlmNextLinkElement == null))
                                {
                                    LinkElementCore.ImagesCenter |= (linkElement.IsOnLink()
                                        ? LinkElementCenterImages.Bulkhead_On
                                        : LinkElementCenterImages.Bulkhead_Off);
                                }
                                // Without the bulkhead, such a connector shows only its side
                                // images and any A/B marker.
                                break;

                            case LinkElementType.Fiber:
                                LinkElementCore.ImagesCenter |= (linkElement.IsOnLink()
                                    ? LinkElementCenterImages.Fiber_On
                                    : LinkElementCenterImages.Fiber_Off);
                                break;

                            case LinkElementType.Splitter:
                                if (linkElement.TwoByNSplitter)
                                {
                                    LinkElementCore.ImagesCenter |= (linkElement.IsOnLink()
                                        ? LinkElementCenterImages.Splitter2N_On
                                        : LinkElementCenterImages.Splitter2N_Off);
                                }
                                else
                                {
                                    LinkElementCore.ImagesCenter |= (linkElement.IsOnLink()
                                        ? LinkElementCenterImages.Splitter1N_On
                                        : LinkElementCenterImages.Splitter1N_Off);
                                }
                                break;

                            case LinkElementType.OtherSegment:
                                LinkElementCore.ImagesCenter |= (linkElement.IsOnLink()
                                    ? LinkElementCenterImages.Other_On
                                    : LinkElementCenterImages.Other_Off);
                                break;

                            case LinkElementType.Launch:
                                LinkElementCore.ImagesCenter |= (linkElement.IsOnLink()
                                    ? LinkElementCenterImages.Launch_On
                                    : LinkElementCenterImages.Launch_Off);
                                break;

                            case LinkElementType.RestartPoint:
                                LinkElementCore.ImagesCenter |= (linkElement.IsOnLink()
                                    ? LinkElementCenterImages.Restart_On
                                    : LinkElementCenterImages.Restart_Off);
                                break;

                            case LinkElementType.EndFiber:
                                LinkElementCore.ImagesCenter |= (linkElement.IsOnLink()
                                    ? LinkElementCenterImages.EndFiber_On
                                    : LinkElementCenterImages.EndFiber_Off);
                                break;

                            case LinkElementType.PreExistingFailure:
                                LinkElementCore.ImagesCenter |= (linkElement.IsOnLink()
                                     ? LinkElementCenterImages.PreExistingFailure_On
                                     : LinkElementCenterImages.PreExistingFailure_Off);
                                break;

                            // Any type not listed above is drawn with the same bulkhead icon that
                            // a connector uses.
                            default:
                                LinkElementCore.ImagesCenter |= (linkElement.IsOnLink()
                                    ? LinkElementCenterImages.Bulkhead_On
                                    : LinkElementCenterImages.Bulkhead_Off);
                                break;
                        }
                    }

                    // NaN marks a missing neighbour and is turned into an empty string instead of
                    // a formatted distance.
                    Distance distanceToPrevious = new Distance(double.NaN);
                    Distance distanceToNext = new Distance(double.NaN);
                    // Distances use the selected element's neighbours even for a sub element, so
                    // every sub element of one parent shows the same neighbour distances.
                    if (OlmPreviousLinkElement != null)
                    {
                        // Positions are expected to increase along the link, so both distances are
                        // positive for ordered elements.
                        distanceToPrevious = new Distance(linkElement.Position - OlmPreviousLinkElement.Position);
                    }

                    if (OlmNextLinkElement != null)
                    {
                        // Example: with this element at 100 and the next at 350, distanceToNext
                        // holds 250 before formatting.
                        distanceToNext = new Distance(OlmNextLinkElement.Position - linkElement.Position);
                    }

                    if (double.IsNaN(distanceToPrevious.Value))
                    {
                        LinkElementCore.PreviousElementDistance = string.Empty;
                    }
                    else
                    {
                        // Both distances are formatted with the same "S3" format and a null format
                        // provider.
                        LinkElementCore.PreviousElementDistance = distanceToPrevious.ToString("S3", null);
                    }

                    if (double.IsNaN(distanceToNext.Value))
                    {
                        LinkElementCore.NextElementDistance = string.Empty;
                    }
                    else
                    {
                        LinkElementCore.NextElementDistance = distanceToNext.ToString("S3", null);
                    }
                }
            }

            // The result is a new object on every call; nothing is cached between calls.
            return LinkElementCore;
        }
    }

    #endregion
}
