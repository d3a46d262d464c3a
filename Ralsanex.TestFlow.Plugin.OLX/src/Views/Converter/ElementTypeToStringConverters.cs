/*
 * Turns a LinkElement into a localized label from the resource class aliased as ResourcesKeys. An
 * element that has sub-elements is labelled as a group whatever its type. Any other element is
 * labelled by its LinkElementType, and types outside the listed cases get the unknown label. The
 * value must be a LinkElement, because the cast throws for any other object type.
 */
using Ralsanex.Olm;
using System;
using System.Globalization;
using Xamarin.Forms;
using ResourcesKeys = Ralsanex.TestFlow.Plugin.OLX.Resources.Resources;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class ElementTypeToStringConverters : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            LinkElement element = (LinkElement)value;

            // A non-empty SubLinkElements list takes priority over Type, e.g. a Splice element
            // with two sub-elements shows the Group text, not the Splice text.
            if (element.SubLinkElements.Count > 0)
            {
                return ResourcesKeys.Group;
            }
            else
            {
                // Each listed type returns its own resource string directly, so no break
                // statements are needed.
                switch (element.Type)
                {
                    case LinkElementType.Connector:
                        {
                            return ResourcesKeys.Connector;
                        }
                    case LinkElementType.Splice:
                        {
                            return ResourcesKeys.Splice;
                        }
                    case LinkElementType.Splitter:
                        {
                            return ResourcesKeys.Splitter;
                        }
                    case LinkElementType.OutOfRange:
                        {
                            return ResourcesKeys.OutOfRange;
                        }
                    case LinkElementType.Macrobend:
                        {
                            return ResourcesKeys.Macrobend;
                        }

                    case LinkElementType.CouplerPort:
                        {
                            return ResourcesKeys.CouplerPort;
                        }

                    case LinkElementType.Switch:
                        {
                            return ResourcesKeys.Switch;
                        }
                    case LinkElementType.Tam:
                        {
                            return ResourcesKeys.Tam;
                        }
                    case LinkElementType.Unexpected:
                        {
                            return ResourcesKeys.Unexpected;
                        }
                    case LinkElementType.Coupler:
                        {
                            return ResourcesKeys.Coupler;
                        }

                    // Undefined shares the default branch, so any type value not listed above also
                    // maps to Unknown.
                    case LinkElementType.Undefined:
                    default:
                        {
                            return ResourcesKeys.Unknown;
                        }
                }


            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
