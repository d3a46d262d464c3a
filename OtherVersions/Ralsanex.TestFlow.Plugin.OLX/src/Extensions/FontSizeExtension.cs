/*
 * XAML markup extension that turns a Source keyword into a font size. The size is the platform's
 * named Label size (Micro, Medium or Large) times the factor in the keyword's suffix, where 1x,
 * 15x, 2x, 25x and 3x mean 1, 1.5, 2, 2.5 and 3. The result is returned as a boxed double.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.OLX.Extensions
{
    /// <summary>
    /// Marking Source as the content property lets markup give the keyword positionally, without
    /// writing "Source=".
    /// </summary>
    [ContentProperty("Source")]
    public class FontSizeExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            switch (Source)
            {
                case "Micro1x":
                    return Device.GetNamedSize(NamedSize.Micro,typeof(Label));
                case "Micro25x":
                    // For example, if the platform's Micro size were 10, Micro25x would give 25.
                    return (Device.GetNamedSize(NamedSize.Micro, typeof(Label)) * 2.5);
                case "Micro15x":
                    return (Device.GetNamedSize(NamedSize.Micro, typeof(Label))) * 1.5;
                case "Micro2x":
                    return (Device.GetNamedSize(NamedSize.Micro, typeof(Label))) * 2.0;
                case "Micro3x":
                    return (Device.GetNamedSize(NamedSize.Micro, typeof(Label))) * 3.0;
                case "Medium1x":
                    return Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                case "Medium15x":
                    return (Device.GetNamedSize(NamedSize.Medium, typeof(Label))) * 1.5;
                case "Medium2x":
                    return (Device.GetNamedSize(NamedSize.Medium, typeof(Label))) * 2.0;
                case "Medium3x":
                    return (Device.GetNamedSize(NamedSize.Medium, typeof(Label))) * 3.0;
                case "Large1x":
                    return Device.GetNamedSize(NamedSize.Large,typeof(Label));
                case "Large25x":
                    return (Device.GetNamedSize(NamedSize.Large, typeof(Label))) * 2.5;
                case "Large2x":
                    return (Device.GetNamedSize(NamedSize.Large, typeof(Label))) * 2.0;
                // Any keyword not listed falls back to Small at 1x, including null and
                // combinations such as Large15x or Large3x that have no case.
                default:
                    return Device.GetNamedSize(NamedSize.Small, typeof(Label));

            }
        }
    }
}
