/*
 * Collects the elements of a link element collection that are on the link and not hidden into an
 * array filled eagerly, so later changes to the collection do not alter the result.
 */
using System.Collections.Generic;
using System.Linq;
using Ralsanex.Olm;

namespace Ralsanex.Olx.Core
{
    public static class LinkElementCollectionExtensions
    {
        public static IEnumerable<BaseLinkElement> GetLinkElementsOnLinkOnlyEnumerator(this LinkElementCollection linkElementCollection)
        {
            var linkElements = new List<BaseLinkElement>();
            foreach (var linkElement in linkElementCollection.GetLinkElementsEnumerator(true, false))
            {
                if (linkElement.IsOnLink() == false)
                {
                    continue;
                }

                if (linkElement.Hidden == false)
                {
                    linkElements.Add(linkElement);
                }
            }
            return linkElements.ToArray();
        }
    }
}
