/*
 * Picks an icon file name for a bool flag, with the converter parameter choosing between a comment
 * icon and an attachment icon. Every case that does not match yields the blank comment icon, and
 * converting back returns the input untouched.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Ralsanex.TestFlowNGMobile.App.Converters
{
    public class BooleanToImageConverter : IValueConverter
    {
        const string CommentImage = "ic_tfm_comment.png";
        const string BlankImage = "ic_tfm_comment_Blank.png";
        const string AttachmentImage ="ic_tfm_attachment.png";
        const string Comment = "Comment";
        const string Attachment = "Attachment";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var image = BlankImage;

            if (parameter != null)
            {
                // A null value counts as false; any other value that is not a bool makes the
                // unboxing cast throw.
                var result = value != null ? (bool) value : false;
                // A parameter that is not a string becomes null here and matches no case.
                var title = parameter as string;
                switch (title)
                {
                    case Comment:
                        image = result ? CommentImage : BlankImage;
                        break;
                    case Attachment:
                        image = result ? AttachmentImage : BlankImage;
                        break;
                }
            }
            return image;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
