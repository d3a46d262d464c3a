/*
 * XAML markup extension that turns a size keyword into a number: the platform's named Label size
 * for Micro, Medium or Large, multiplied by the factor that keyword selects. Any other keyword, a
 * null Source included, yields the plain Small size.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ralsanex.TestFlow.Plugin.Opm.Extensions
{
    /// <summary>
    /// ContentProperty makes Source the extension's implicit argument, so XAML can pass the keyword
    /// without naming the property.
    /// </summary>
    [ContentProperty (nameof (Source))]
    public class FontSizeExtension : IMarkupExtension
    {
        public string Source { get; set; }

        /// <summary>
        /// Sizes are read from the platform on every call, and the result is a boxed double.
        /// </summary>
        public object ProvideValue (IServiceProvider serviceProvider)
        {
            switch(Source)
            {
                case "Micro1x":
                    return Device.GetNamedSize(NamedSize.Micro, typeof(Label));
                // This keyword scales by 1.8, so a Micro size of 10 yields 18.
                case "Micro15x":
                    return Device.GetNamedSize(NamedSize.Micro, typeof(Label)) * 1.8;
                case "Micro2x":
                    return Device.GetNamedSize(NamedSize.Micro, typeof(Label)) * 2;//2x 
                case "Micro25x":
                    return Device.GetNamedSize(NamedSize.Micro, typeof(Label)) * 2.5;//2.5x 
                case "Micro3x":
                    return Device.GetNamedSize(NamedSize.Micro, typeof(Label)) * 3;//3x  
                case "Medium1x":
                    return Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                case "Medium2x":
                    return Device.GetNamedSize(NamedSize.Medium, typeof(Label)) * 2;
                case "Medium3x":
                    return Device.GetNamedSize(NamedSize.Medium, typeof(Label)) * 3;
                case "Large1x":
                    return Device.GetNamedSize(NamedSize.Large, typeof(Label));
                case "Large2x":
                    return Device.GetNamedSize(NamedSize.Large, typeof(Label)) * 2;//2x
                case "Large25x":
                    return Device.GetNamedSize(NamedSize.Large, typeof(Label))*2.5;
                case "Large3x":
                    return Device.GetNamedSize(NamedSize.Large, typeof(Label)) * 3;//3x 
                case "Large32x":
                    return Device.GetNamedSize(NamedSize.Large, typeof(Label)) * 3.2;//3.2x 
                case "Large35x":
                    return Device.GetNamedSize(NamedSize.Large, typeof(Label)) * 3.5;//3.5x 
                case "Large4x":
                    return Device.GetNamedSize(NamedSize.Large, typeof(Label)) * 4;//4x 
                case "Large45x":
                    return Device.GetNamedSize(NamedSize.Large, typeof(Label)) * 4.5;//4.5x 
                // The fallback also catches differences in letter case, because the string switch
                // compares ordinally and case-sensitively.
                default:
                    return Device.GetNamedSize (NamedSize.Small, typeof (Label));
            }
        }
    }
}
