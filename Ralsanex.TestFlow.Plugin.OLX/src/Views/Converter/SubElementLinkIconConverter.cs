/*
 * Maps a sub-element's TestVerdict to a link icon name, with a "Small" variant chosen by the
 * binding parameter.
 */
using System;
using System.Globalization;
using Ralsanex.Olx.Core.Models;
using Xamarin.Forms;

namespace Ralsanex.TestFlow.Plugin.OLX.Views.Converter
{
    public class SubElementLinkIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            TestVerdict linkStatus = (TestVerdict)value;
            string image = string.Empty;
            // Any non-null parameter selects the small variant, whatever its text.
            if (parameter != null)
                image = "Small";
            // Pass and Fail add the icon file name after the prefix, e.g. a Pass verdict with a
            // parameter gives "SmallElementLinkPass.png".
            switch (linkStatus)
            {
                case TestVerdict.Pass:
                    {
                        image = image + "ElementLinkPass.png";
                        break;
                    }
                case TestVerdict.Fail:
                    {
                        image = image + "ElementLinkFail.png";
                        break;
                    }
            }
            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
