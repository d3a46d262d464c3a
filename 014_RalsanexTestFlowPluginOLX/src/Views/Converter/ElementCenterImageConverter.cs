using Ralsanex.Olx.Core.Models;
using System;
using System.Globalization;
using Xamarin.Forms;
namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    /// <summary>
    /// Picks the location icon from flag bits; AB is tested first because it may contain both the A
    /// and B bits.
    /// </summary>
    public class ElementCenterLocationIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            #region Link Details - ElementCenterLocationIconConverter

            LinkElementCenterImages convertValue = (LinkElementCenterImages)value;
            String locationName = "";

            // The test is for all bits of the flag, so a combined value must include every bit of
            // ElementAB to match.
            if ((convertValue & LinkElementCenterImages.ElementAB) == LinkElementCenterImages.ElementAB)
            {
                locationName = "ElementAB.png";
            }
            else if ((convertValue & LinkElementCenterImages.ElementA) == LinkElementCenterImages.ElementA)
            {
                locationName = "ElementA.png";
            }
            else if ((convertValue & LinkElementCenterImages.ElementB) == LinkElementCenterImages.ElementB)
            {
                locationName = "ElementB.png";
            }

            // With no matching flag, the result is the parameter prefix alone, or an empty string.
            if (parameter != null)
            {
                return parameter + locationName;
            }
            else
            {
                return locationName;
            }

            #endregion
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Picks the element-type icon from flag bits. The first match in this chain wins, so when
    /// several flags are set, the earlier branch decides the icon.
    /// </summary>
    public class ElementCenterIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            #region Link Details - ElementCenterIconConverter

            // The unboxing cast throws on null or on a value of another type.
            LinkElementCenterImages convertValue = (LinkElementCenterImages)value;
            String actonStateImageName = "";

            // An "On" flag is always tested before its "Off" flag, so a value with both set shows
            // the On icon.
            if ((convertValue & LinkElementCenterImages.ElementBulkheadOn) == LinkElementCenterImages.ElementBulkheadOn)
            {
                actonStateImageName = "ElementTypeBulkheadOnLink.png";
            }
            else
            if ((convertValue & LinkElementCenterImages.ElementBulkheadOff) == LinkElementCenterImages.ElementBulkheadOff)
            {
                actonStateImageName = "ElementTypeBulkheadOffLink.png";
            }
            else
            if ((convertValue & LinkElementCenterImages.ElementCouplerOn) == LinkElementCenterImages.ElementCouplerOn)
            {
                actonStateImageName = "ElementTypeCouplerOnLink.png";
            }
            else
            if ((convertValue & LinkElementCenterImages.ElementCouplerOff) == LinkElementCenterImages.ElementCouplerOff)
            {
                actonStateImageName = "ElementTypeCouplerOffLink.png";
            }
            else
            if ((convertValue & LinkElementCenterImages.ElementOutOfRangeOn) == LinkElementCenterImages.ElementOutOfRangeOn)
            {
                actonStateImageName = "ElementTypeOutofrangeOnLink.png";
            }
            else
            if ((convertValue & LinkElementCenterImages.ElementOutOfRangeOff) == LinkElementCenterImages.ElementOutOfRangeOff)
            {
                actonStateImageName = "ElementTypeOutofrangeOffLink.png";
            }
            else if ((convertValue & LinkElementCenterImages.ElementMacroBendOn) == LinkElementCenterImages.ElementMacroBendOn)
            {
                actonStateImageName = "ElementTypeMacrobendOnLink.png";
            }
            else if ((convertValue & LinkElementCenterImages.ElementMacroBendOff) == LinkElementCenterImages.ElementMacroBendOff)
            {
                actonStateImageName = "ElementTypeMacrobendOffLink.png";
            }
            else if ((convertValue & LinkElementCenterImages.ElementGroupOn) == LinkElementCenterImages.ElementGroupOn)
            {
                actonStateImageName = "ElementTypeGroupOnLink.png";
            }
            else if ((convertValue & LinkElementCenterImages.ElementGroupOff) == LinkElementCenterImages.ElementGroupOff)
            {
                actonStateImageName = "ElementTypeGroupOffLink.png";
            }
            else if ((convertValue & LinkElementCenterImages.ElementSpliceOn) == LinkElementCenterImages.ElementSpliceOn)
            {
                actonStateImageName = "ElementTypeSpliceOnLink.png";
            }
            else if ((convertValue & LinkElementCenterImages.ElementSpliceOff) == LinkElementCenterImages.ElementSpliceOff)
            {
                actonStateImageName = "ElementTypeSpliceOffLink.png";
            }
            else
            if ((convertValue & LinkElementCenterImages.ElementSwitchOn) == LinkElementCenterImages.ElementSwitchOn)
            {
                // The switch icons do not follow the ElementType...Link naming used by the other
                // icons.
                actonStateImageName = "Switch_On.png";
            }
            else
            if ((convertValue & LinkElementCenterImages.ElementSwitchOff) == LinkElementCenterImages.ElementSwitchOff)
            {
                actonStateImageName = "Switch_Off.png";
            }
            else if ((convertValue & LinkElementCenterImages.Element_1_x_N_SplitterOn) == LinkElementCenterImages.Element_1_x_N_SplitterOn)
            {
                actonStateImageName = "ElementTypeSplitter1NOnLink.png";
            }
            else if ((convertValue & LinkElementCenterImages.Element_1_x_N_SplitterOff) == LinkElementCenterImages.Element_1_x_N_SplitterOff)
            {
                actonStateImageName = "ElementTypeSplitter1NOffLink.png";
            }
            else if ((convertValue & LinkElementCenterImages.Element_2_x_N_SplitterOn) == LinkElementCenterImages.Element_2_x_N_SplitterOn)
            {
                actonStateImageName = "ElementTypeSplitter2NOnLink.png";
            }
            else if ((convertValue & LinkElementCenterImages.Element_2_x_N_SplitterOff) == LinkElementCenterImages.Element_2_x_N_SplitterOff)
            {
                actonStateImageName = "ElementTypeSplitter2NOffLink.png";
            }

            // The parameter is used as a prefix, such as a resource path. With no matching flag,
            // the result is the prefix alone or an empty string.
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
