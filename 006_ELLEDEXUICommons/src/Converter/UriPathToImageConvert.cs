/*
 * Binding converter that treats a value's text as a relative URI and loads a BitmapImage from it.
 * Null or empty input yields null, and converting back always throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace ELLEDEX.UI.Commons.Converter
{

    public class UriPathToImageConvert : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && !string.IsNullOrEmpty(value.ToString()))
            {
                // Text that is not a valid relative URI makes the Uri constructor throw here.
                return new BitmapImage(new Uri(value.ToString(), UriKind.Relative));
            }
            return null;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
