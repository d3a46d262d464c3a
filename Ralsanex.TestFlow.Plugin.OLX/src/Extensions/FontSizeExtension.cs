/*
 * A XAML markup extension that turns a size key into a font size. The key picks a platform named
 * size for Label and a multiplier, and the product is returned as a double.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Extensions
{
    /// <summary>
    /// ContentProperty lets the key be written as the extension's bare argument instead of Source=.
    /// </summary>
    [ContentProperty("Source")]
    public class FontSizeExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var sizeString = Source;

            // Keys are matched exactly and case-sensitively. The factors are 1.8 for Micro15x, 2.5
            // for Micro25x and Large25x, and 2 or 3 for the 2x and 3x keys. Example: if Large is
            // 20, Large25x yields 50.
            switch (sizeString)
            {
                case "Micro1x":
                    return Device.GetNamedSize(NamedSize.Micro, typeof(Label));

                case "Micro15x":
                    return (Device.GetNamedSize(NamedSize.Micro, typeof(Label)) * 1.8);

                case "Micro2x":
                    return (Device.GetNamedSize(NamedSize.Micro, typeof(Label)) * 2d);

                case "Micro3x":
                    return (Device.GetNamedSize(NamedSize.Micro, typeof(Label)) * 3d);

                case "Medium1x":
                    return Device.GetNamedSize(NamedSize.Medium, typeof(Label));

                case "Medium2x":
                    return (Device.GetNamedSize(NamedSize.Medium, typeof(Label)) * 2d);

                case "Medium3x":
                    return (Device.GetNamedSize(NamedSize.Medium, typeof(Label)) * 3d);

                case "Large1x":
                    return Device.GetNamedSize(NamedSize.Large, typeof(Label));

                case "Large2x":
                    return (Device.GetNamedSize(NamedSize.Large, typeof(Label)) * 2d);

                case "Large25x":
                    return (Device.GetNamedSize(NamedSize.Large, typeof(Label)) * 2.5);

                case "Micro25x":
                    return (Device.GetNamedSize(NamedSize.Micro, typeof(Label)) * 2.5);

                // A null, misspelled or unlisted key falls back to the Small named size instead of
                // failing.
                default:
                    return Device.GetNamedSize(NamedSize.Small, typeof(Label));
            }
        }
    }
}
