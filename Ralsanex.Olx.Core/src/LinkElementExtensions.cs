/*
 * Helpers on link elements: whether an element counts as on the link from its status flags, how
 * many of its sub elements are visible, and which resource string names its type, where an element
 * with more than one visible sub element is named as a group.
 */
using Ralsanex.Olm;

namespace Ralsanex.Olx.Core
{
    public static class LinkElementExtensions
    {
        public static bool IsOnLink(this BaseLinkElement linkElement)
        {
            // The first test reads as ((Status & OutFromLink) == OutFromLink) == false, so an
            // element is on the link when OutFromLink is clear, or when OutFromLinkInStart or
            // OutFromLinkInEnd is set even though OutFromLink is set.
            return ((linkElement.Status & LinkElementStatus.OutFromLink) == LinkElementStatus.OutFromLink == false ||
                    (linkElement.Status & LinkElementStatus.OutFromLinkInStart) == LinkElementStatus.OutFromLinkInStart ||
                    (linkElement.Status & LinkElementStatus.OutFromLinkInEnd) == LinkElementStatus.OutFromLinkInEnd);
        }

        public static int NumberOfVisibleSubElements(this LinkElement linkElement)
        {
            var num = 0;
            // A null element has zero visible sub elements.
            if (linkElement != null)
            {
                foreach (var subLinkElement in linkElement.SubLinkElements)
                {
                    if (subLinkElement.Hidden == false)
                    {
                        num++;
                    }
                }
            }
            return num;
        }

        public static string ToResourceString(this LinkElementType type)
        {
            switch (type)
            {
                case LinkElementType.Connector:
                    return Ralsanex.Olx.Core.Properties.Resources.LinkElementTypeConnector;
                case LinkElementType.Coupler:
                    return Ralsanex.Olx.Core.Properties.Resources.LinkElementTypeCoupler;
                case LinkElementType.CouplerPort:
                    return Ralsanex.Olx.Core.Properties.Resources.LinkElementTypeCouplerPort;
                case LinkElementType.Macrobend:
                    return Ralsanex.Olx.Core.Properties.Resources.LinkElementTypeMacrobend;
                case LinkElementType.OutOfRange:
                    return Ralsanex.Olx.Core.Properties.Resources.LinkElementTypeOutOfRange;
                case LinkElementType.Splice:
                    return Ralsanex.Olx.Core.Properties.Resources.LinkElementTypeSplice;
                case LinkElementType.Splitter:
                    return Ralsanex.Olx.Core.Properties.Resources.LinkElementTypeSplitter;
                case LinkElementType.Switch:
                    return Ralsanex.Olx.Core.Properties.Resources.LinkElementTypeSwitch;
                case LinkElementType.Tam:
                    return Ralsanex.Olx.Core.Properties.Resources.LinkElementTypeTam;
                case LinkElementType.Unexpected:
                    return Ralsanex.Olx.Core.Properties.Resources.LinkElementTypeUnexpected;
                // Any other value maps to the Unknown string.
                default:
                    return Ralsanex.Olx.Core.Properties.Resources.LinkElementTypeUnknown;
            }
        }

        public static string GetTypeResourceString(this BaseLinkElement baselinkElement)
        {
            // An element that is not a LinkElement becomes null here and counts as zero, so it
            // gets its plain type name; e.g. three visible sub elements give the group string,
            // while one gives the type string.
            int i = (baselinkElement as LinkElement).NumberOfVisibleSubElements();
            if (i <= 1)
            {
                return baselinkElement.Type.ToResourceString();
            }
            return Ralsanex.Olx.Core.Properties.Resources.LinkElementTypeGroup;
        }
    }
}
