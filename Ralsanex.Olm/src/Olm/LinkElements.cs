using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Ralsanex.Otdr;

namespace Ralsanex.Olm
{
    /// <summary>
    /// The kind of a link element.
    /// </summary>
    public enum LinkElementType
    {
        Undefined = 0,
        Connector,
        Coupler,
        CouplerPort,
        Macrobend,
        OutOfRange,
        Splice,
        AttenuatingSplice,
        Splitter,
        Switch,
        Tam,
        Unexpected,
        RestartPoint,
        PreExistingFailure,
        Fiber,
        OtherSegment,
        Launch,
        EndFiber,
        EndReflection,
        ModuleReflection,
        NoReflection
    }

    /// <summary>
    /// Where a link element lies relative to the link, and other states.
    /// </summary>
    [Flags]
    public enum LinkElementStatus
    {
        None = 0,
        /// <summary>The element lies outside the link (in the launch or receive cable).</summary>
        OutFromLink = 1,
        OutFromLinkInStart = 2,
        OutFromLinkInEnd = 4,
        /// <summary>The element is the start of the link.</summary>
        OnLinkStart = 8,
        /// <summary>The element is the end of the link.</summary>
        OnLinkEnd = 16,
        Other = 32,
        RemoteSideDarkFiber = 64,
        NotAffectingLinkStatus = 128,
        /// <summary>The element was found on no wavelength's trace but one.</summary>
        Orphan = 256
    }

    /// <summary>
    /// The values an event shows on one wavelength (dB).
    /// </summary>
    public class PhysicalEvent
    {
        public double Loss { get; set; } = double.NaN;
        public double Reflectance { get; set; } = double.NaN;
        public OtdrStatus Status { get; set; }
    }

    /// <summary>
    /// An element's event on one wavelength (nm).
    /// </summary>
    public class OlmPhysicalEvent
    {
        public double Wavelength { get; set; }
        public PhysicalEvent PhysicalEvent { get; set; }
    }

    /// <summary>
    /// What link elements and sub link elements share. Positions are meters from the link start.
    /// </summary>
    public abstract class BaseLinkElement
    {
        public LinkElementType Type { get; set; }
        public LinkElementStatus Status { get; set; }
        public double Position { get; set; } = double.NaN;
        public bool Hidden { get; set; }
        /// <summary>The N of a 1xN (or 2xN) splitter.</summary>
        public int SplitterRatio { get; set; }
        public bool TwoByNSplitter { get; set; }
        /// <summary>The diagnosis texts given for this element.</summary>
        public List<string> LinkReports { get; set; } = new List<string>();
        /// <summary>The element's event on each wavelength.</summary>
        public List<OlmPhysicalEvent> PhysicalEvents { get; set; } = new List<OlmPhysicalEvent>();

        /// <summary>The event with the highest loss, or null.</summary>
        [JsonIgnore]
        public OlmPhysicalEvent WorstLoss => PhysicalEvents
            .Where(e => e.PhysicalEvent != null && !double.IsNaN(e.PhysicalEvent.Loss))
            .OrderByDescending(e => e.PhysicalEvent.Loss).FirstOrDefault();

        /// <summary>The event with the highest reflectance, or null.</summary>
        [JsonIgnore]
        public OlmPhysicalEvent WorstReflectance => PhysicalEvents
            .Where(e => e.PhysicalEvent != null && !double.IsNaN(e.PhysicalEvent.Reflectance))
            .OrderByDescending(e => e.PhysicalEvent.Reflectance).FirstOrDefault();

        /// <summary>The highest loss over the wavelengths (NaN without one).</summary>
        [JsonIgnore]
        public double HighestLoss => WorstLoss?.PhysicalEvent.Loss ?? double.NaN;

        /// <summary>The highest reflectance over the wavelengths (NaN without one).</summary>
        [JsonIgnore]
        public double HighestReflectance => WorstReflectance?.PhysicalEvent.Reflectance ?? double.NaN;

        /// <summary>True for a link element made of more than one visible sub element.</summary>
        public static bool IsGroup(BaseLinkElement element)
        {
            return element is LinkElement linkElement && linkElement.SubLinkElements.Count(s => !s.Hidden) > 1;
        }
    }

    /// <summary>
    /// One element of a group (a link element made of several close events).
    /// </summary>
    public class SubLinkElement : BaseLinkElement
    {
    }

    /// <summary>
    /// An element found on the link: connector, splice, splitter...
    /// </summary>
    public class LinkElement : BaseLinkElement
    {
        public List<SubLinkElement> SubLinkElements { get; set; } = new List<SubLinkElement>();

        /// <summary>The user changed this element after the measurement.</summary>
        public bool Changed { get; set; }
    }

    /// <summary>
    /// The link elements of a measurement, in position order.
    /// </summary>
    public class LinkElementCollection : List<LinkElement>
    {
        /// <summary>
        /// The link elements and/or their sub elements in link order; each element's sub elements follow it.
        /// </summary>
        public IEnumerable<BaseLinkElement> GetLinkElementsEnumerator(bool includeLinkElements, bool includeSubLinkElements)
        {
            foreach (var linkElement in this)
            {
                if (includeLinkElements)
                {
                    yield return linkElement;
                }
                if (includeSubLinkElements)
                {
                    foreach (var subLinkElement in linkElement.SubLinkElements)
                    {
                        yield return subLinkElement;
                    }
                }
            }
        }
    }
}
