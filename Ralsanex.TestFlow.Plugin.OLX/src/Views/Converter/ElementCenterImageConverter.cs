/*
 * Two converters turn a LinkElementCenterImages flag value into an image file name for the link
 * details view. One picks a location image (A, B or AB); the other picks an element-type image
 * with its on or off state. Each tests flags in a fixed order and takes the first whose bits are
 * all set, so the order of the checks decides which image wins when several flags are present. No
 * match gives an empty name, and in both converters a non-null parameter is prepended to the
 * result as a path prefix.
 */
using Ralsanex.Olx.Core.Models;
using System;
using System.Globalization;
using Xamarin.Forms;
namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class ElementCenterLocationIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            #region Link Details - ElementCenterLocationIconConverter

            // The value must be a boxed LinkElementCenterImages; null or another type throws on
            // unboxing.
            LinkElementCenterImages convertValue = (LinkElementCenterImages)value;
            String locationName = "";

            // AB is tested before A and B, so a value holding all of AB's bits gets the combined
            // image rather than one of the single-side images.
            if ((convertValue & LinkElementCenterImages.AB) == LinkElementCenterImages.AB)
            {
                locationName = "ElementAB.png";
            }
            else if ((convertValue & LinkElementCenterImages.A) == LinkElementCenterImages.A)
            {
                locationName = "ElementA.png";
            }
            else if ((convertValue & LinkElementCenterImages.B) == LinkElementCenterImages.B)
            {
                locationName = "ElementB.png";
            }

            if (parameter != null)
            {
                // With no matching flag, a non-null parameter comes back alone, for example "img/"
                // instead of "img/ElementA.png".
                return parameter + locationName;
            }
            else
            {
                return locationName;
            }

            #endregion
        }

        /// <summary>
        /// One-way only: writing a target value back to the source throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Picks the element-type image. Each type has an On and an Off file, and the types are tried
    /// in order: bulkhead, coupler, out-of-range, macrobend, group, splice, switch, then both
    /// splitter kinds.
    /// </summary>
    public class ElementCenterIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            #region Link Details - ElementCenterIconConverter

            LinkElementCenterImages convertValue = (LinkElementCenterImages)value;
            // Starts empty so that a value with none of the listed flags produces no file name of
            // its own.
            String actonStateImageName = "";

            // Each test needs every bit of the flag to be present. If a value carries flags for
            // two types, say Coupler_On and Splice_On, the earlier check wins and the coupler
            // image is used. Within a type, On is tried before Off.
            if ((convertValue & LinkElementCenterImages.Bulkhead_On) == LinkElementCenterImages.Bulkhead_On)
            {
                actonStateImageName = "ElementTypeBulkheadOnLink.png";
            }
            else
            if ((convertValue & LinkElementCenterImages.Bulkhead_Off) == LinkElementCenterImages.Bulkhead_Off)
            {
                actonStateImageName = "ElementTypeBulkheadOffLink.png";
            }
            else
            if ((convertValue & LinkElementCenterImages.Coupler_On) == LinkElementCenterImages.Coupler_On)
            {
                actonStateImageName = "ElementTypeCouplerOnLink.png";
            }
            else
            if ((convertValue & LinkElementCenterImages.Coupler_Off) == LinkElementCenterImages.Coupler_Off)
            {
                actonStateImageName = "ElementTypeCouplerOffLink.png";
            }
            else
            if ((convertValue & LinkElementCenterImages.Outoffrange_On) == LinkElementCenterImages.Outoffrange_On)
            {
                actonStateImageName = "ElementTypeOutofrangeOnLink.png";
            }
            else
            if ((convertValue & LinkElementCenterImages.Outoffrange_Off) == LinkElementCenterImages.Outoffrange_Off)
            {
                actonStateImageName = "ElementTypeOutofrangeOffLink.png";
            }
            else if ((convertValue & LinkElementCenterImages.Macrobend_On) == LinkElementCenterImages.Macrobend_On)
            {
                actonStateImageName = "ElementTypeMacrobendOnLink.png";
            }
            else if ((convertValue & LinkElementCenterImages.Macrobend_Off) == LinkElementCenterImages.Macrobend_Off)
            {
                actonStateImageName = "ElementTypeMacrobendOffLink.png";
            }
            else if ((convertValue & LinkElementCenterImages.Group_On) == LinkElementCenterImages.Group_On)
            {
                actonStateImageName = "ElementTypeGroupOnLink.png";
            }
            else if ((convertValue & LinkElementCenterImages.Group_Off) == LinkElementCenterImages.Group_Off)
            {
                actonStateImageName = "ElementTypeGroupOffLink.png";
            }
            else if ((convertValue & LinkElementCenterImages.Splice_On) == LinkElementCenterImages.Splice_On)
            {
                actonStateImageName = "ElementTypeSpliceOnLink.png";
            }
            else if ((convertValue & LinkElementCenterImages.Splice_Off) == LinkElementCenterImages.Splice_Off)
            {
                actonStateImageName = "ElementTypeSpliceOffLink.png";
            }
            else
            if ((convertValue & LinkElementCenterImages.Switch_On) == LinkElementCenterImages.Switch_On)
            {
                // Switch images follow a different naming pattern from the others, without the
                // ElementType prefix and Link suffix.
                actonStateImageName = "Switch_On.png";
            }
            else
            if ((convertValue & LinkElementCenterImages.Switch_Off) == LinkElementCenterImages.Switch_Off)
            {
                actonStateImageName = "Switch_Off.png";
            }
            else if ((convertValue & LinkElementCenterImages.Splitter1N_On) == LinkElementCenterImages.Splitter1N_On)
            {
                actonStateImageName = "ElementTypeSplitter1NOnLink.png";
            }
            else if ((convertValue & LinkElementCenterImages.Splitter1N_Off) == LinkElementCenterImages.Splitter1N_Off)
            {
                actonStateImageName = "ElementTypeSplitter1NOffLink.png";
            }
            else if ((convertValue & LinkElementCenterImages.Splitter2N_On) == LinkElementCenterImages.Splitter2N_On)
            {
                actonStateImageName = "ElementTypeSplitter2NOnLink.png";
            }
            else if ((convertValue & LinkElementCenterImages.Splitter2N_Off) == LinkElementCenterImages.Splitter2N_Off)
            {
                actonStateImageName = "ElementTypeSplitter2NOffLink.png";
            }

            // An empty name here means none of the listed flags matched.
            if (parameter != null)
            {
                return parameter + actonStateImageName;
            }
            else
            {
                return actonStateImageName;
            }

            #endregion 
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
